using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Transactions;
using CALLAREL.PhotoTag.Data.Interfaces;

namespace CALLAREL.PhotoTag.Data
{
    /// <summary>
    /// Collects data actions and saves them together inside one TransactionScope.
    /// </summary>
    public class UnitOfWork
    {
        /// <summary>
        /// Set only by some constructors; otherwise false. It is passed to context-free actions.
        /// </summary>
        private bool Validate { get; set; }

        public List<IDataAction> Actions { get; set; }
        public PhotoTagEntities Context { get; set; }
        public TransactionScope TransactionScope { get; set; }

        public UnitOfWork()
        {
            Context = new PhotoTagEntities();
            Actions = new List<IDataAction>();
        }

        public UnitOfWork(bool validateEntitiesOnSave)
        {
            Context = new PhotoTagEntities();
            Actions = new List<IDataAction>();
            Context.Configuration.ValidateOnSaveEnabled = validateEntitiesOnSave;
            Validate = validateEntitiesOnSave;
        }
        /// <summary>
        /// Constructor that takes a generic data context used for all actions in the unit of work object.
        /// </summary>
        /// <param name="ctx"></param>
        public UnitOfWork(PhotoTagEntities ctx)
        {
            Context = ctx;
            Actions = new List<IDataAction>();
        }

        public UnitOfWork(PhotoTagEntities ctx, bool validateEntitiesOnSave)
        {
            Context = ctx;
            Context.Configuration.ValidateOnSaveEnabled = validateEntitiesOnSave;
            Actions = new List<IDataAction>();
        }

        /// <summary>
        /// When discrete repositories are used, Context stays null, and each action saves through
        /// its own context with the Validate setting.
        /// </summary>
        public UnitOfWork(bool validateEntitiesOnSave, bool useDiscreteRepositories)
        {
            Validate = validateEntitiesOnSave;
            if (useDiscreteRepositories == true)
            {
                Context = null;
            }
            else
            {
                Context = new PhotoTagEntities();
                Context.Configuration.ValidateOnSaveEnabled = Validate;
            }
            Actions = new List<IDataAction>();
        }

        /// <summary>
        /// A supplied scope is owned by the caller. Save neither completes nor disposes it.
        /// </summary>
        public UnitOfWork(TransactionScope trans)
        {
            TransactionScope = trans;
            Context = new PhotoTagEntities();
            Actions = new List<IDataAction>();
        }

        public UnitOfWork(TransactionScope trans, PhotoTagEntities context)
        {
            TransactionScope = trans;
            Context = context;
            Actions = new List<IDataAction>();
        }

        /// <summary>
        /// Used to build up data actions that will be performed when the Save method is
        /// called on the Unit of work.  You can utilize the Context of the Unit of Work or not.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entity"></param>
        /// <param name="action"></param>
        public void AddAction<T>(T entity, DataActions action)
            where T : class
        {
            // With a shared context, actions only stage changes, and one SaveChanges in Save
            // commits them all.
            if (this.Context != null)
            {
                var da = new DataAction<T>(this.Context, entity, action);
                Actions.Add(da);
            }
            else
            {
                var da = new DataAction<T>(entity, action, Validate);
                Actions.Add(da);
            }
        }

        /// <summary>
        /// Used to execute a save on the AddActions in the order they were added; and utliizing the data context passed to the constructor.
        /// </summary>
        public void Save()
        {
            // A new scope is created only when none was supplied. It is completed and disposed
            // here.
            var localTrans = this.TransactionScope != null ? this.TransactionScope : new TransactionScope();

            try
            {
                foreach (var a in Actions)
                {
                    // Actions run in the order they were added, before the shared context is
                    // saved.
                    a.Save();
                }
                if (this.Context != null)
                {
                    this.Context.SaveChanges();
                }
                // If anything throws before this line, the local scope is disposed uncompleted,
                // and its work rolls back.
                if (this.TransactionScope == null)
                {
                    localTrans.Complete();
                }
            }
            catch (DbEntityValidationException exv)
            {
                throw new RepositoryException(exv.Message, exv);
            }
            catch (DbUpdateException dbx)
            {
                // Uses the innermost of the two nested exceptions for the message, usually the
                // database's own error text.
                throw new RepositoryException(dbx.InnerException.InnerException != null ? dbx.InnerException.InnerException.Message : dbx.InnerException.Message, dbx);
            }
            catch (Exception ex)
            {
                throw new RepositoryException(ex.Message, ex);
            }
            finally
            {
                if (this.TransactionScope == null)
                {
                    localTrans.Dispose();
                }
            }
        }
    }
}
