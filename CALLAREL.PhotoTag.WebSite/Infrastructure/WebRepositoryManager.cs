/*
 * Hands out repositories that all share one PhotoTagEntities context, created in the constructor,
 * each given the same log and the per-call options. The manager disposes that context when it is
 * disposed. Log categories are stored separately and stay null until SetLogCategories is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALLAREL.Contracts;
using CALLAREL.PhotoTag.Data;
using CALLAREL.PhotoTag.Data.Interfaces;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public sealed class WebRepositoryManager : IWebRepositoryManager
    {
        private PhotoTagEntities _dataContext;
        private IAppLog _appLog;

        public WebRepositoryManager(IAppLog appLog)
        {
            _appLog = appLog;
            _dataContext = new PhotoTagEntities();
        }

        public T GetRepository<T, E>(bool enableLazyLoading = true, bool validateOnSave = true, bool autoSave = true)
            where T : IRepository<E>, new()
        {
            T repository = new T();
            repository.AppLogger = _appLog; 
            // Every repository gets the same context, so entities tracked through one are shared
            // with the others from this manager.
            repository.Initialize(_dataContext, false, enableLazyLoading, validateOnSave, autoSave);
            return repository;
        }
      
        public IEnumerable<String> LogCategories { get; private set; }

        public void SetLogCategories(params String[] categories)
        {
            // ToList copies the arguments, so later changes to the caller's array don't alter
            // LogCategories.
            LogCategories = categories.ToList();
        }

        // To detect redundant calls
        private bool _disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer passes false, so the context is disposed only by an explicit Dispose. The
        /// _disposed flag turns any repeated call into a no-op.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (_dataContext != null)
                    _dataContext.Dispose();
            }

            _disposed = true;
        }

        // This code added to correctly implement the disposable pattern.
        ~WebRepositoryManager()
        {
            Dispose(false);
        }
    }
}
