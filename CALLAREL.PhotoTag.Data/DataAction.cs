using System.Data.Entity;
using CALLAREL.PhotoTag.Data.Interfaces;

namespace CALLAREL.PhotoTag.Data
{
    /// <summary>
    /// One insert, update or delete of an entity. With a shared context Save only stages the
    /// change, and the unit of work saves the context; without one Save commits through a
    /// context of its own.
    /// </summary>
    public class DataAction<T> : IDataAction where T : class
    {
        private readonly PhotoTagEntities _context;
        private readonly T _entity;
        private readonly DataActions _action;
        private readonly bool _validate;

        public DataAction(PhotoTagEntities context, T entity, DataActions action)
        {
            _context = context;
            _entity = entity;
            _action = action;
        }

        public DataAction(T entity, DataActions action, bool validate)
        {
            _entity = entity;
            _action = action;
            _validate = validate;
        }

        public void Save()
        {
            if (_context != null)
            {
                Stage(_context);
                return;
            }

            // The context is left open: a failed save hands its entries to the unit of work, which
            // reads their validation results.
            var context = new PhotoTagEntities();
            context.Configuration.ValidateOnSaveEnabled = _validate;
            Stage(context);
            context.SaveChanges();
        }

        private void Stage(PhotoTagEntities context)
        {
            switch (_action)
            {
                case DataActions.Add:
                    context.Set<T>().Add(_entity);
                    break;
                case DataActions.Update:
                    context.Set<T>().Attach(_entity);
                    context.Entry(_entity).State = EntityState.Modified;
                    break;
                case DataActions.Delete:
                    context.Set<T>().Remove(context.Set<T>().Attach(_entity));
                    break;
            }
        }
    }
}
