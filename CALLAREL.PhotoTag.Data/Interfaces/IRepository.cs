/*
 * Declares the data access for one entity type. Initialize takes a context and switches for
 * proxies, lazy loading, validation on save and automatic saving. Queries return list or single
 * result wrappers, the SingleEntity forms return the bare entity, and Add, Update and Delete each
 * return a RepositoryResult.
 */
using System;
using System.Linq.Expressions;
using CALLAREL.Contracts;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Repositories;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    /// <summary>
    /// Generic data access for one entity type; Repository&lt;T&gt; implements it.
    /// </summary>
    public interface IRepository<T>
    {
        /// <summary>
        /// Every switch defaults to true, so passing only a context turns all four on.
        /// </summary>
        void Initialize(PhotoTagEntities dataContext, bool enableProxies = true, bool enableLazyLoading = true, bool validateOnSave = true, bool autoSave = true);
        IAppLog AppLogger { get; set; }

        RepositoryResultList<T> GetAll();

        RepositoryResultList<T> Find(Expression<Func<T, bool>> filter);
        RepositoryResultList<T> Find(Expression<Func<T, bool>> filter, params string[] includes);
        RepositoryResultList<T> Find(Expression<Func<T, bool>> filter, PagingCriteria paging);

        RepositoryResultSingle<T> Single(Expression<Func<T, bool>> filter);
        RepositoryResultSingle<T> Single(Expression<Func<T, bool>> filter, params string[] includes);
        T SingleEntity(Expression<Func<T, bool>> filter);
        T SingleEntity(Expression<Func<T, bool>> filter, params string[] includes);

        RepositoryResult Add(T item, bool throwException = true);
        RepositoryResult Update(T item, bool throwException = true);
        RepositoryResult Delete(T item, bool throwException = true);
    }
}
