using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using CALLAREL.Contracts;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Interfaces;


namespace CALLAREL.PhotoTag.Data.Repositories
{
    /// <summary>
    /// A helper wrapper around the Entity DB Context which allows
    /// you to perform low-level generic CRUD type operations against
    /// a SQL database. This Repository uses the Entity.DbContext and
    /// generic LINQ queries to read and write values to and from the
    /// database.
    /// 
    /// It is recommended that you set up a strongly typed Repository
    /// that subclasses this repository and exposes its public members
    /// to create all data access operations for a given type.
    /// </summary>
    /// <typeparam name="T">Any POCO type that represents your table</typeparam>
    public class Repository<T> : IRepository<T>, IDisposable where T : class
    {

        /// <summary>
        /// Backing field for Validate. It changes only when a context exists; while one exists,
        /// Validate reads the context's own ValidateOnSaveEnabled.
        /// </summary>
        bool _validate = false;

        /// <summary>
        /// Instance of the DbContext
        /// </summary>
        private PhotoTagEntities _ctx;

        #region Constructors
        /// <summary>
        /// Default constructor that creates a new context
        /// </summary>
        public Repository()
        {
            // Each constructor either creates or receives the context first, because every later
            // line configures _ctx.
            _ctx = new PhotoTagEntities();
            // Proxies together with lazy loading let navigation properties load on first access,
            // as long as this context is still open.
            _ctx.Configuration.ProxyCreationEnabled = true;
            _ctx.Configuration.LazyLoadingEnabled = true;
            _ctx.Configuration.ValidateOnSaveEnabled = true;

            // Routes every SQL command the context issues to LogSql. Nothing is written until
            // AppLogger is assigned.
            _ctx.Database.Log = LogSql;
            

            // Add, Update and Delete commit immediately unless Autosave is later set to false.
            Autosave = true; // default behavior anyway
        }

        /// <summary>
        /// Repository Constructor
        /// </summary>
        /// <param name="validateEntitiesOnSave">Validate Entities on Save operations</param>
        public Repository(bool validateEntitiesOnSave)
        {
            _ctx = new PhotoTagEntities();
            _ctx.Configuration.ProxyCreationEnabled = true;
            _ctx.Configuration.LazyLoadingEnabled = true;
            // Only the validation flag comes from the caller. Proxies and lazy loading stay on, as
            // in the default constructor.
            _ctx.Configuration.ValidateOnSaveEnabled = validateEntitiesOnSave;

            _ctx.Database.Log = LogSql;

            Autosave = true;
        }

        /// <summary>
        /// Constructor that sets all context options
        /// </summary>
        public Repository(bool validateEntitiesOnSave, bool autoSave, bool enableProxies, bool enableLazyLoad)
        {
            _ctx = new PhotoTagEntities();
            // This overload lets the caller turn off proxies and lazy loading. Without them,
            // related data appears only through the include overloads.
            _ctx.Configuration.ProxyCreationEnabled = enableProxies;
            _ctx.Configuration.LazyLoadingEnabled = enableLazyLoad;
            _ctx.Configuration.ValidateOnSaveEnabled = validateEntitiesOnSave;

            _ctx.Database.Log = LogSql;

            Autosave = autoSave;
        }

        /// <summary>
        /// Allows passing the context in the constructor.
        /// </summary>
        /// <param name="context">An existing DbContext instance</param>
        public Repository(PhotoTagEntities context)
        {
            // The repository takes the caller's context, and Dispose disposes it. Share one
            // context across repositories only while none of them has been disposed.
            _ctx = context;
            // These two assignments copy the context's own values back into it, so the existing
            // proxy and lazy-load settings are kept. Validation is not touched here.
            _ctx.Configuration.ProxyCreationEnabled = context.Configuration.ProxyCreationEnabled;
            _ctx.Configuration.LazyLoadingEnabled = context.Configuration.LazyLoadingEnabled;
            // This replaces any Database.Log handler already set on the shared context. The last
            // repository built on it wins.
            _ctx.Database.Log = LogSql;
            Autosave = true;
        }

        /// <summary>
        /// Allows passing the context in the constructor.
        /// </summary>
        /// <param name="context">An existing DbContext instance</param>
        /// <param name="validateEntitesOnSave">Validate Entities on Save operations</param>
        public Repository(PhotoTagEntities context, bool validateEntitesOnSave)
        {
            _ctx = context;
            _ctx.Configuration.ProxyCreationEnabled = context.Configuration.ProxyCreationEnabled;
            _ctx.Configuration.LazyLoadingEnabled = context.Configuration.LazyLoadingEnabled;
            // This overrides the shared context's validation setting for every user of that
            // context, not just this repository.
            _ctx.Configuration.ValidateOnSaveEnabled = validateEntitesOnSave;

            _ctx.Database.Log = LogSql;

            Autosave = true;
        }
        #endregion

        #region Generic Initialization
        /// <summary>
        /// Common initialization routine for the Repository
        /// </summary>
        /// <param name="enableProxies">Determines whether .NET proxies are created - DbSet members become virtual</param>
        /// <param name="enableLazyLoading">Determines whether lazyloading is enabled.</param>
        /// <param name="validateOnSave">If true validates updates against POCO reference validation attributes on save</param>
        /// <param name="autoSave">If true changes to entities are automatically persisted on SaveChanges() calls.</param>
        public void Initialize(bool enableProxies = true, bool enableLazyLoading = true, bool validateOnSave = true, bool autoSave = true)
        {
            // A new context replaces _ctx, and the previous one is disposed. Anything tracked by
            // the old context is no longer reachable through this repository.
            Initialize(new PhotoTagEntities(), enableProxies, enableLazyLoading, validateOnSave, autoSave);
        }

        /// <summary>
        /// Common initialization routine for the Repository
        /// </summary>
        /// <param name="dataContext">An instance of a DbContext to use with this Repository</param>
        /// <param name="enableProxies">Determines whether .NET proxies are created - DbSet members become virtual</param>
        /// <param name="enableLazyLoading">Determines whether lazyloading is enabled.</param>
        /// <param name="validateOnSave">If true validates updates against POCO reference validation attributes on save</param>
        /// <param name="autoSave">If true changes to entities are automatically persisted on SaveChanges() calls.</param>
        public void Initialize(PhotoTagEntities dataContext, bool enableProxies = true, bool enableLazyLoading = true, bool validateOnSave = true, bool autoSave = true)
        {
            // The settings below are applied to the given context, so they also affect any other
            // code holding it. A different context held before, such as the one a constructor
            // created, is disposed.
            if (_ctx != null && _ctx != dataContext) _ctx.Dispose();
            _ctx = dataContext;
            _ctx.Configuration.ProxyCreationEnabled = enableProxies;
            _ctx.Configuration.LazyLoadingEnabled = enableLazyLoading;
            _ctx.Configuration.ValidateOnSaveEnabled = validateOnSave;

            _ctx.Database.Log = LogSql;
            
            Autosave = autoSave;
        }  
        #endregion

        #region GetAll Overloads
        /// <summary>
        /// Get a query
        /// </summary>
        /// <returns></returns>
        public RepositoryResultList<T> GetAll()
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();
            
            try
            {
                // Only a deferred sequence is stored here. The query runs when the caller
                // enumerates it, so database errors surface at that point and are not caught by
                // this method.
                output.PhotoTagEntities = _ctx.Set<T>().AsEnumerable();
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;
        }
        #endregion

        #region GetAll with Includes
        /// <summary>
        /// Retrieves a query with things that can be eagerly loaded.
        /// 
        /// Example: 
        /// Context.OrderRepository.GetAll("OrderItems","Customer");
        /// </summary>
        /// <param name="includes"></param>
        /// <returns></returns>
        public RepositoryResultList<T> GetAll(params string[] includes)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();            
            
            try
            {
                // *** Easy to use LINQ syntax to make this more generic than
                // *** having special dbset.Include() fiddling
                var dbSet = _ctx.Set<T>();
                // A no-op Where turns the DbSet into an IQueryable, so Include can be chained in a
                // loop. An empty includes array leaves a plain query.
                var query = dbSet.Where(t => true);
                        
                foreach (string include in includes)
                    query = query.Include(include);

                // Execution is deferred. The context must still be alive when the result is
                // enumerated.
                output.PhotoTagEntities = query.AsEnumerable<T>();
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;
        }
        #endregion

        #region GetAll with paging parameters
        /// <summary>
        /// Retrieves a query with paging enabled.
        /// 
        /// Example: 
        /// Context.OrderRepository.GetAll(new PagingCriteria() {
        ///     StartRecord = 10, 
        ///     TakeCount = 20, 
        ///     SortBy = "EntryDate ASC"}
        /// );
        /// </summary>
        /// <param name="paging"></param>
        /// <returns></returns>
        public RepositoryResultList<T> GetAll(PagingCriteria paging)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();            
            
            try
            {
                var dbSet = _ctx.Set<T>();
                var query = dbSet.Where(t => true);
                // The total is counted before paging, so TotalItemCount is the size of the whole
                // table, not of the returned page.
                int total = query.Count();
                
                output.PhotoTagEntities = query
                    .AsQueryable()
                    .OrderBy(paging.SortBy + " " + paging.SortDirection)
                    .Skip(paging.StartRecord - 1)
                    .Take(paging.TakeCount).AsEnumerable<T>();
                output.TotalItemCount = total;

                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;
        }
        #endregion

        #region GetAll with paging and include
        /// <summary>
        /// Retrieves a query with paging enabled and sorting included.
        /// 
        /// Example: 
        /// Context.OrderRepository.GetAll(new PagingCriteria() {
        ///     StartRecord = 10, 
        ///     TakeCount = 20, 
        ///     SortBy = "EntryDate ASC"},
        ///     "OrderItems","Customer"
        /// );
        /// </summary>
        /// <param name="paging">Paging Critiera for sorting/paging</param>
        /// <param name="includes">List of object references to eager load</param>
        /// <returns></returns>
        public RepositoryResultList<T> GetAll(PagingCriteria paging, params string[] includes)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();            
            
            try
            {
                var dbSet = _ctx.Set<T>();
                var query = dbSet.Where(t => true);
                // Counting happens before the includes are added. Includes do not change the row
                // count, only what is loaded with each row.
                int total = query.Count();

                foreach (string include in includes)
                    query = query.Include(include);
                
                output.PhotoTagEntities = query
                    .AsQueryable()
                    .OrderBy(paging.SortBy + " " + paging.SortDirection)
                    .Skip(paging.StartRecord - 1)
                    .Take(paging.TakeCount).AsEnumerable<T>();
                output.TotalItemCount = total;

                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;
        }
        #endregion

        #region Find with Where predicate
        /// <summary>
        /// Finds entities based on a expression filter
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public RepositoryResultList<T> Find(Expression<Func<T, bool>> filter)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();           
            
            try
            {
                // The expression is compiled into a delegate, so this Where runs in memory over
                // the enumerated set rather than being translated to SQL.
                output.PhotoTagEntities = _ctx.Set<T>().Where(filter.Compile());
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }
        #endregion

        #region Find with Where and include parameters
        /// <summary>
        /// Finds a entities based on a filter with optional eagerly loaded objects. 
        /// Note that filter is separated from eager includes.
        /// </summary>
        /// <example>"
        /// var orders = new OrderRepository().Find(o => o.Status == "CLOSED","OrderItems",'Customer');
        /// </example>
        /// <param name="includes">
        /// Object references to load:
        /// OrderItems includes a collection, Customer an instance reference.
        /// </param>
        /// <param name="filter">
        /// Where clause lambda expression
        /// </param>        
        /// <returns>Entity collection - not tracked</returns>
        public RepositoryResultList<T> Find(Expression<Func<T, bool>> filter, params string[] includes)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();           
            
            try
            {
                var dbSet = _ctx.Set<T>();
                var query = dbSet.Where(t => true);
                
                foreach (string include in includes)
                    query = query.Include(include);

                // The includes are applied to the query before the compiled filter runs in memory,
                // so the eager loads are part of the SQL and the filter is not.
                output.PhotoTagEntities = query.Where(filter.Compile());
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }
        #endregion

        #region Find with Where and paging parameters
        /// <summary>
        /// Finds a entities based on a filter with optional paging parameters. 
        /// </summary>
        /// <example>"
        /// var paging = new PagingCriteria() { StartRecord= 0, TakeCount=10 };
        /// var orders = new OrderRepository().Find(o => o.Status == "CLOSED"); 
        /// </example>
        /// <param name="filter">
        /// Where clause lambda expression
        /// </param>
        /// <param name="paging">
        /// Criteria for paging/sorting clause.
        /// </param>
        /// <returns>Entity collection - not tracked</returns>
        public RepositoryResultList<T> Find(Expression<Func<T, bool>> filter, PagingCriteria paging)
        {
            RepositoryResultList<T> output = new RepositoryResultList<T>();           
            
            try
            {                  
                // to get count we have to iterate the original collection here
                var coll = _ctx.Set<T>().Where(filter.Compile());
                // Count enumerates the filtered sequence, and the paging below enumerates it
                // again. The database is therefore read twice for one call.
                int total = coll.Count();
                                                    
                output.PhotoTagEntities = coll
                    .AsQueryable()
                    .OrderBy(paging.SortBy + " " + paging.SortDirection)
                    .Skip(paging.StartRecord - 1)
                    .Take(paging.TakeCount).AsEnumerable<T>();
                    
                output.TotalItemCount = total;                   
            
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }
        #endregion

        #region Find with Where and paging and include parameters
        /// <summary>
        /// Finds a entities based on a filter with optional paging parameters. 
        /// And if available eagerly loads object outlined in the include list.
        /// Note that where expression is separated from eager loads.
        /// </summary>
        /// <example>"
        /// var orders = new OrderRepository().Find(o => o.Status == "CLOSED","OrderItems",'Customer'); 
        /// </example>
        /// <param name="filter">
        /// Where clause lambda expression
        /// </param>
        /// <param name="paging">
        /// Criteria for paging/sorting clause.
        /// </param>
        /// <param name="includes">
        /// Object references to load:
        /// OrderItems includes a collection, Customer an instance reference.
        /// </param>
        /// <returns>Entity collection - not tracked</returns>
        public RepositoryResultList<T> Find(Expression<Func<T, bool>> filter, PagingCriteria paging, params string[] includes)
        {
            // With no paging criteria, this falls back to the unpaged include overload, so
            // TotalItemCount is not set.
            if (paging == null) return Find(filter, includes);

            RepositoryResultList<T> output = new RepositoryResultList<T>();           
            
            try
            {
                var dbSet = _ctx.Set<T>();
                var query = dbSet.Where(t => true);

                foreach (string include in includes)
                    query = query.Include(include);
                
                // The compiled filter moves evaluation into memory. The trailing AsQueryable only
                // wraps the in-memory results so the string-based OrderBy can be applied.
                query = query.AsQueryable().Where(filter.Compile()).AsQueryable();
                {

                    // to get count we have to iterate the original collection here
                    int total = query.Count();

                    output.PhotoTagEntities = query
                        .AsQueryable()
                        .OrderBy(paging.SortBy + " " + paging.SortDirection)
                        .Skip(paging.StartRecord - 1)
                        .Take(paging.TakeCount)
                        .AsEnumerable<T>();
                    
                    // This is the count of filtered rows before Skip and Take. Callers use it to
                    // work out the number of pages.
                    output.TotalItemCount = total;
                                                                                  
                    output.NoErrors = true;
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }
        #endregion

        #region Single methods
        /// <summary>
        /// Returns a single entity based on a filter expression.
        /// </summary>
        /// <param name="filter">
        /// Where condition
        /// </param>
        /// <returns>Entity instance - not tracked</returns>
        public RepositoryResultSingle<T> Single(Expression<Func<T, bool>> filter)
        {
            RepositoryResultSingle<T> output = new RepositoryResultSingle<T>();                        
            
            try
            {
                // The expression is passed uncompiled here, so it is translated to SQL. More than
                // one match throws, and that exception is caught and reported through NoErrors and
                // Message.
                output.Entity = _ctx.Set<T>().SingleOrDefault(filter);
                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }

        /// <summary>
        /// Gets a total record count bases on an expression predicate
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int GetRecordCount(Expression<Func<T, bool>> filter)
        {
            var dbSet = _ctx.Set<T>();
            var query = dbSet.Where(t => true);

            // this forces the model to evaluate the where clause - use the specific expression w/paging
            // to make sure that paging sorting work properly
            query = query.AsQueryable().Where(filter.Compile()).AsQueryable();
            int total = query.Count();

            return total;            
        }

        /// <summary>
        /// Gets a total count of records in the table
        /// </summary>
        /// <returns></returns>
        public int GetRecordCount()
        {
            // This count is translated to SQL. No rows are loaded.
            return _ctx.Set<T>().Count();
        }

        /// <summary>
        /// Returns a single entity based on a filter expression, optional eagerly loaded objects. 
        /// Note that filter is separated from eager includes.
        /// </summary>
        /// <param name="filter">
        /// Where clause condition
        /// </param>
        /// <param name="includes">
        /// Object references to load explicitly:
        /// OrderItems includes a collection, Customer an instance reference.
        /// </param>
        /// <returns>Entity instance - not tracked</returns>
        public RepositoryResultSingle<T> Single(Expression<Func<T, bool>> filter,params string[] includes)
        {
            RepositoryResultSingle<T> output = new RepositoryResultSingle<T>();                        
            
            try
            {
                var query = _ctx.Set<T>().Where(t => true);

                // apply eagerly loaded references
                foreach (string include in includes)
                    query = query.Include(include);

                // More than one match throws inside the try block and is reported as NoErrors
                // false. No match returns a null Entity with NoErrors true.
                output.Entity = query.SingleOrDefault(filter.Compile());


                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);
                output.NoErrors = false;
                output.Message = ex.Message;
            }

            return output;            
        }
        #endregion

        #region CRUD Operations
        /// <summary>        
        /// Adds a new entity to this DataContext instance.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public RepositoryResult Add(T item,bool throwException = true)
        {
            RepositoryResult output = new RepositoryResult();

            try
            {
                var dbSet = _ctx.Set<T>();
                // Setting the state to Added after Add is redundant for a new entity, but it also
                // forces Added if the item was already tracked in another state.
                dbSet.Add(item);
                _ctx.Entry(item).State = System.Data.Entity.EntityState.Added;

                // With Autosave off, the add stays pending until SaveChanges is called. Any
                // validation error then surfaces from that call instead of here.
                if (Autosave)
                    _ctx.SaveChanges();

                output.NoErrors = true;                
            }
            catch (Exception ex)
            {
                LogError(ex);

                // By default failures are rethrown, wrapped in RepositoryException. Pass
                // throwException false to get a result object with NoErrors false instead.
                if (throwException)
                    throw new RepositoryException(ex.Message, ex);

                output.Message = ex.Message;
                output.NoErrors = false;
            }

            return output;
        }

        /// <summary>
        /// Updates any changes made to an unbound context. 
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public RepositoryResult Update(T item, bool throwException = true)
        {
            RepositoryResult output = new RepositoryResult();

            try
            {
                var dbSet = _ctx.Set<T>();
                // Attaching fails if another instance with the same key is already tracked by this
                // context. Entities read through this same repository are already tracked.
                dbSet.Attach(item);
                // Marking the entity Modified writes every mapped column, not just the changed
                // ones.
                _ctx.Entry(item).State = System.Data.Entity.EntityState.Modified;

                if (Autosave == true)
                    _ctx.SaveChanges();

                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);

                if (throwException)
                    throw new RepositoryException(ex.Message, ex);

                output.Message = ex.Message;
                output.NoErrors = false;
            }

            return output;
        }
        
        /// <summary>
        /// Deletes an entity from the underlying dataset
        /// </summary>
        /// <param name="item"></param>
        public RepositoryResult Delete(T item,bool throwException = true)
        {
            RepositoryResult output = new RepositoryResult();

            try
            {
                var dbSet = _ctx.Set<T>();
                // An entity must be attached before Remove can delete it. Attach returns the
                // tracked instance, which is the one that gets removed.
                T entity = dbSet.Attach(item);
                if (entity != null)
                    _ctx.Set<T>().Remove(entity);

                if (Autosave == true)
                    _ctx.SaveChanges();

                output.NoErrors = true;
            }
            catch (Exception ex)
            {
                LogError(ex);

                if (throwException)
                    throw new RepositoryException(ex.Message, ex);

                output.Message = ex.Message;
                output.NoErrors = false;
            }

            return output;
        }
        #endregion

        /// <summary>
        /// This also disposes a context passed in by the caller, so no other repository sharing it
        /// can be used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (_ctx != null)
                _ctx.Dispose();
        }

        #region Repository IEnumerable Results

        /// <summary>
        /// Retrieves business objects through the Repository by returning 
        /// an IEnumerable result set that uses deferred execution syntax. 
        /// The result allows you to tap into the IQueryable query before
        /// the query is executed.
        ///
        /// Deferred execution means: if you call the GetQueryable method
        /// you only receive a query pointer - execution doesn't take place until
        /// you actually start iterating over the result.
        ///
        /// Useful if you want to pull a subset of the data (ie. executing
        /// additional LINQ expressions).
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetQueryable()
        {
            var dbSet = _ctx.Set<T>();
            // The return type is IEnumerable. Further LINQ operators called on it through that
            // type run in memory unless the caller casts back to IQueryable.
            return dbSet.AsQueryable<T>();
        }

        
        /// <summary>
        /// Retrieves business IEnumerable
        /// from the Repository
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetAllEntity()
        {
            var dbSet = _ctx.Set<T>();
            // Enumerating this sequence loads every row of the table.
            return dbSet.AsEnumerable<T>();
        }

        /// <summary>
        /// Retrieves business IEnumerable with includes
        /// from the Repository
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetAllEntity(params string[] includes)
        {
            var dbSet = _ctx.Set<T>();
            var query = dbSet.Where(t => true);
            
            foreach (string include in includes)
                query = query.Include(include);

            return query.AsEnumerable<T>();
        }

        /// <summary>
        /// Retrieves IEnumerable list of business objects based on a filter
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> FindEntity(Expression<Func<T, bool>> filter)
        {
            var dbSet = _ctx.Set<T>();
            // AsEnumerable makes the following Where run in memory over every row.
            var query = dbSet.AsEnumerable();
             
            return query.Where(filter.Compile()).AsEnumerable<T>();
        }

        /// <summary>
        /// Retrieves IEnumerable list of entities based on a filter including sub objects.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> FindEntity(Expression<Func<T, bool>> filter, params string[] includes)
        {
            var dbSet = _ctx.Set<T>();
            var query = dbSet.Where(t => true);

            foreach (string include in includes)
                query = query.Include(include);
            
            // The includes go into the SQL query, while the compiled filter is applied in memory
            // to the loaded rows.
            return query.Where(filter.Compile());
        }

        /// <summary>
        /// Retrieves a single entity from the database
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        T IRepository<T>.SingleEntity(Expression<Func<T, bool>> filter)
        {
            var dbSet = _ctx.Set<T>();
            // More than one match throws, and this method does not catch it.
            T entity = dbSet.SingleOrDefault<T>(filter);
            return entity;
        }

        /// <summary>
        /// Retrieves a single entity with include options from the database
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        T IRepository<T>.SingleEntity(Expression<Func<T, bool>> filter, params string[] includes)
        {
            var dbSet = _ctx.Set<T>();
            // The filter runs in SQL before the includes, and FirstOrDefault does not throw on
            // several matches, unlike the overload without includes.
            var query = dbSet.Where(filter);

            foreach (string include in includes)
                query = query.Include(include);
                                  
            return query.FirstOrDefault();
        }


        #endregion

        #region Properties

        /// <summary>
        /// Determines whether Add, Update and Delete operations are autocommited when
        /// these operations are called or whether the changes are left pending
        /// for multiple operations and have to be explicitly committed using
        /// SaveChanges.
        /// 
        /// When this value is set to false, changes are not committed
        /// and you have to explicitly call SaveChanges to commit them.
        /// </summary>
        public bool Autosave { get; set; }

        /// <summary>
        /// Determines whether the context validates entities on save
        /// </summary>
        public bool Validate
        {
            get { return _ctx != null ? _ctx.Configuration.ValidateOnSaveEnabled : _validate; }
            set
            {
                // While there is no context, the assignment is ignored and the getter keeps the
                // old value.
                if (_ctx != null)
                {
                    _validate = value;
                    _ctx.Configuration.ValidateOnSaveEnabled = value;
                }

            }
        }

        
        /// <summary>
        /// Persists changes to the database when Autosave is false.
        /// This is an absolute method that commits all current changes in
        /// Context independent of the entity parameter involved.
        /// </summary>
        public void SaveChanges()
        {
            // Commits every pending change in the context, including changes made through other
            // repositories that share it.
            _ctx.SaveChanges();
        }
        

        /// <summary>
        /// Access to the Entity Framework DbContext
        /// </summary>
        public PhotoTagEntities Context
        {
            get { return _ctx; }
        }

        /// <summary>
        /// Reference to the application logger.
        /// 
        /// Use this reference to plug your own logger
        /// into the Repository.
        /// </summary>
        public IAppLog AppLogger { get; set; }


        /// <summary>
        /// Log categories to apply to this repository instance
        /// </summary>
        public IEnumerable<string> LogCategories { get; set; }
        #endregion


        #region Logging/Error Handlers

        /// <summary>
        /// Writes out an error log that includes the exception and
        /// the current call stack.
        /// </summary>
        /// <param name="ex">Exception to log</param>        
        protected virtual void LogError(Exception ex)
        {
            if (AppLogger != null)
            {
                // The first three stack lines are dropped to hide the logging frames themselves.
                // Joining with an empty string keeps the carriage returns that remain from each
                // line.
                string stack = string.Join("", Environment.StackTrace.Split('\n').Skip<string>(3).ToArray<string>());

                string msg = ex.ToString() + Environment.NewLine + stack;
                
                // Errors are logged only when AppLogger is set. Otherwise they are only reflected
                // in the returned result.
                AppLogger.LogError(LogCategories,msg);
            }
        }

        /// <summary>
        /// Logs a generic message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="insertions"></param>
        protected virtual void LogTrace(string message, string[] insertions)
        {
            if (AppLogger != null)
                AppLogger.LogInformation(LogCategories,message, insertions);           
        }

        /// <summary>
        /// Handles logging of SQL commands issued into the DbContext.
        /// 
        /// This handler hooks up the logger so that the SQL
        /// commands going to the server are logged.
        /// </summary>
        /// <param name="info"></param>
        protected virtual void LogSql(string info)
        {            
            // This handler is called for every SQL fragment the context emits, so it can log
            // heavily. It is silent when no logger is set.
            if (AppLogger != null)
                AppLogger.LogInformation(LogCats.Sql, info);            
        }
        #endregion

        /// <summary>
        /// Static method that forces that Entity Data model
        /// to execute agains the database by checking for a count
        /// of a given database.
        /// 
        /// Useful to avoid long running first database access on first
        /// usage.
        /// </summary>
        /// <param name="throwException"></param>
        /// <returns></returns>
        public static bool TestDatabaseConnection(bool throwException)
        {
            // A fresh context is created and disposed here. This is separate from any
            // repository's own context.
            var ctx = new PhotoTagEntities();

            try
            {
                // Querying a real table forces model building and opening the connection, so the
                // first call in a session pays that startup cost.
                int count = ctx.Set<CALLAREL.PhotoTag.Domain.Directory>().Count();
            }
            catch (Exception ) 
            {
                // With throwException false, any failure, not only connection errors, simply
                // returns false.
                if (throwException)
                    throw;

                return false;
            }
            finally
            {
                ctx.Dispose();
            }

            return true;
        }
    }
}
