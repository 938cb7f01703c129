/*
 * Declares a disposable source of typed repositories, each repository built for one entity type E.
 */
using CALLAREL.PhotoTag.Data.Interfaces;
using System;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public interface IWebRepositoryManager : IDisposable
    {
        void Dispose();
        /// <summary>
        /// T needs a parameterless constructor; by default lazy loading is off, while validation on
        /// save and auto-save are on.
        /// </summary>
        T GetRepository<T, E>(bool enableLazyLoading = false, bool validateOnSave = true, bool autoSave = true) where T : IRepository<E>, new();
    }
}
