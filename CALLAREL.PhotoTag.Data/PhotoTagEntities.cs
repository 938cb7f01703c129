/*
 * Entity Framework database-first context that exposes the photo-tagging tables as DbSets and
 * wraps the stored procedures ResetDatabase, SearchPhotosAll, SearchPhotosAny, CopyTag and
 * MergeTags. Constructors pick the connection and may switch proxy creation and lazy loading. They
 * may then send a SET TRANSACTION ISOLATION LEVEL command through RawContext before the caller
 * runs any query. Each procedure wrapper turns its C# arguments into ObjectParameters, with typed
 * null parameters for missing arguments, and calls ExecuteFunction on the underlying
 * ObjectContext. Overloads that take a MergeOption pass it through to control how returned
 * entities join the context's tracked objects.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data
{
    public class PhotoTagEntities : DbContext
    {
        public PhotoTagEntities(string nameOrConnectionString) : base(nameOrConnectionString)
        {
            // DEFAULT sends no command, so the database's own isolation level stays in effect.
            SetLockingScheme(DatabaseLockingScheme.DEFAULT);
        }

        public PhotoTagEntities(string nameOrConnectionString,
            bool enableProxies, bool enableLazyLoad, DatabaseLockingScheme lockingScheme = DatabaseLockingScheme.DEFAULT)
            : base(nameOrConnectionString)
        {
            // In EF6, lazy loading works through proxies, so enableLazyLoad affects navigation
            // properties only when enableProxies is also true.
            Configuration.LazyLoadingEnabled = enableLazyLoad;
            Configuration.ProxyCreationEnabled = enableProxies;
            SetLockingScheme(lockingScheme);
        }

        /// <summary>
        /// Uses DbContext's parameterless constructor, so EF finds the connection by convention
        /// from the context's type name rather than from a passed string.
        /// </summary>
        public PhotoTagEntities(bool enableProxies, bool enableLazyLoad, DatabaseLockingScheme lockingScheme = DatabaseLockingScheme.DEFAULT)
        {
            Configuration.LazyLoadingEnabled = enableLazyLoad;
            Configuration.ProxyCreationEnabled = enableProxies;
            SetLockingScheme(lockingScheme);
        }


        /// <summary>
        /// Builds the SQL from the enum name by swapping underscores for spaces: a member named
        /// READ_COMMITTED becomes SET TRANSACTION ISOLATION LEVEL READ COMMITTED. It runs as a
        /// store command during construction, so the database must be reachable then, and a name
        /// the database does not accept as an isolation level makes the constructor throw.
        /// </summary>
        private void SetLockingScheme(DatabaseLockingScheme lockingScheme)
        {
            if (lockingScheme != DatabaseLockingScheme.DEFAULT)
            {
                RawContext.ExecuteStoreCommand("SET TRANSACTION ISOLATION LEVEL " + lockingScheme.ToString().Replace("_", " "));
            }
        }

        /// <summary>
        /// Exposes the ObjectContext behind this DbContext. SetLockingScheme uses it, while the
        /// procedure wrappers reach the same object through their own interface cast.
        /// </summary>
        public ObjectContext RawContext
        {
            get
            {
                return ((IObjectContextAdapter)this).ObjectContext;
            }
        }

        /// <summary>
        /// Reads the connection string named PhotoTagEntities from configuration. Proxy and
        /// lazy-loading settings keep EF defaults, and no isolation command is sent.
        /// </summary>
        public PhotoTagEntities()
            : base("name=PhotoTagEntities")
        {
        }

        /// <summary>
        /// Throwing stops EF from building a model from the classes, so the mapping must come from
        /// the metadata in the connection string. A plain connection string sends EF down the Code
        /// First path, which reaches this method and fails.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Directory> Directories { get; set; }
        public virtual DbSet<PhotoFile> PhotoFiles { get; set; }
        public virtual DbSet<Tag> Tags { get; set; }
        public virtual DbSet<AppUser> AppUsers { get; set; }
        public virtual DbSet<AccessControl> AccessControls { get; set; }
        public virtual DbSet<sysdiagram> sysdiagrams { get; set; }
        public virtual DbSet<Photo> Photos { get; set; }
        public virtual DbSet<SystemVariable> SystemVariables { get; set; }

        /// <summary>
        /// Runs the ResetDatabase function import with no parameters and returns the int that
        /// ExecuteFunction reports from the store.
        /// </summary>
        public virtual int ResetDatabase()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("ResetDatabase");
        }

        /// <summary>
        /// Null words become typed NULL string parameters instead of being dropped, so the
        /// procedure always receives all three. For example, SearchPhotosAll("cat", null, null)
        /// sends word2 and word3 as NULL; how a NULL word affects matching is up to the procedure.
        /// The returned ObjectResult can be enumerated only once, so callers that need it twice
        /// must copy it to a list.
        /// </summary>
        public virtual ObjectResult<Photo> SearchPhotosAll(string word1, string word2, string word3)
        {
            var word1Parameter = word1 != null ?
                new ObjectParameter("word1", word1) :
                new ObjectParameter("word1", typeof(string));

            var word2Parameter = word2 != null ?
                new ObjectParameter("word2", word2) :
                new ObjectParameter("word2", typeof(string));

            var word3Parameter = word3 != null ?
                new ObjectParameter("word3", word3) :
                new ObjectParameter("word3", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Photo>("SearchPhotosAll", word1Parameter, word2Parameter, word3Parameter);
        }

        /// <summary>
        /// Same call with a MergeOption. For example, NoTracking returns Photo objects the context
        /// does not track, while AppendOnly leaves already tracked copies of the same rows
        /// unchanged.
        /// </summary>
        public virtual ObjectResult<Photo> SearchPhotosAll(string word1, string word2, string word3, MergeOption mergeOption)
        {
            var word1Parameter = word1 != null ?
                new ObjectParameter("word1", word1) :
                new ObjectParameter("word1", typeof(string));

            var word2Parameter = word2 != null ?
                new ObjectParameter("word2", word2) :
                new ObjectParameter("word2", typeof(string));

            var word3Parameter = word3 != null ?
                new ObjectParameter("word3", word3) :
                new ObjectParameter("word3", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Photo>("SearchPhotosAll", mergeOption, word1Parameter, word2Parameter, word3Parameter);
        }

        /// <summary>
        /// Builds its parameters exactly as SearchPhotosAll does and differs only in the procedure
        /// name it calls.
        /// </summary>
        public virtual ObjectResult<Photo> SearchPhotosAny(string word1, string word2, string word3)
        {
            var word1Parameter = word1 != null ?
                new ObjectParameter("word1", word1) :
                new ObjectParameter("word1", typeof(string));

            var word2Parameter = word2 != null ?
                new ObjectParameter("word2", word2) :
                new ObjectParameter("word2", typeof(string));

            var word3Parameter = word3 != null ?
                new ObjectParameter("word3", word3) :
                new ObjectParameter("word3", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Photo>("SearchPhotosAny", word1Parameter, word2Parameter, word3Parameter);
        }

        /// <summary>
        /// MergeOption variant of SearchPhotosAny, passed through as in the SearchPhotosAll
        /// overload.
        /// </summary>
        public virtual ObjectResult<Photo> SearchPhotosAny(string word1, string word2, string word3, MergeOption mergeOption)
        {
            var word1Parameter = word1 != null ?
                new ObjectParameter("word1", word1) :
                new ObjectParameter("word1", typeof(string));

            var word2Parameter = word2 != null ?
                new ObjectParameter("word2", word2) :
                new ObjectParameter("word2", typeof(string));

            var word3Parameter = word3 != null ?
                new ObjectParameter("word3", word3) :
                new ObjectParameter("word3", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Photo>("SearchPhotosAny", mergeOption, word1Parameter, word2Parameter, word3Parameter);
        }

        /// <summary>
        /// A missing copyTagId is sent as a NULL typed int, so the procedure still gets the
        /// parameter, and rows are returned as Tag entities.
        /// </summary>
        public virtual ObjectResult<Tag> CopyTag(Nullable<int> copyTagId, string newTagName, string newSearchTagName)
        {
            var copyTagIdParameter = copyTagId.HasValue ?
                new ObjectParameter("copyTagId", copyTagId) :
                new ObjectParameter("copyTagId", typeof(int));

            var newTagNameParameter = newTagName != null ?
                new ObjectParameter("newTagName", newTagName) :
                new ObjectParameter("newTagName", typeof(string));

            var newSearchTagNameParameter = newSearchTagName != null ?
                new ObjectParameter("newSearchTagName", newSearchTagName) :
                new ObjectParameter("newSearchTagName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Tag>("CopyTag", copyTagIdParameter, newTagNameParameter, newSearchTagNameParameter);
        }

        /// <summary>
        /// MergeOption variant of CopyTag; with the default AppendOnly, a returned Tag that the
        /// context already tracks keeps its in-memory values.
        /// </summary>
        public virtual ObjectResult<Tag> CopyTag(Nullable<int> copyTagId, string newTagName, string newSearchTagName, MergeOption mergeOption)
        {
            var copyTagIdParameter = copyTagId.HasValue ?
                new ObjectParameter("copyTagId", copyTagId) :
                new ObjectParameter("copyTagId", typeof(int));

            var newTagNameParameter = newTagName != null ?
                new ObjectParameter("newTagName", newTagName) :
                new ObjectParameter("newTagName", typeof(string));

            var newSearchTagNameParameter = newSearchTagName != null ?
                new ObjectParameter("newSearchTagName", newSearchTagName) :
                new ObjectParameter("newSearchTagName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<Tag>("CopyTag", mergeOption, copyTagIdParameter, newTagNameParameter, newSearchTagNameParameter);
        }

        /// <summary>
        /// sourceTagIdList goes to the procedure as a single string, so its format is whatever
        /// MergeTags parses. A null mergeToTagId is sent as a typed NULL int, like copyTagId, and
        /// rows come back as MergeResult objects in a once-only ObjectResult.
        /// </summary>
        public virtual ObjectResult<MergeResult> MergeTags(Nullable<int> mergeToTagId, string sourceTagIdList, string mergeToNewName, string mergeToNewSearchName)
        {
            var mergeToTagIdParameter = mergeToTagId.HasValue ?
                new ObjectParameter("mergeToTagId", mergeToTagId) :
                new ObjectParameter("mergeToTagId", typeof(int));

            var sourceTagIdListParameter = sourceTagIdList != null ?
                new ObjectParameter("sourceTagIdList", sourceTagIdList) :
                new ObjectParameter("sourceTagIdList", typeof(string));

            var mergeToNewNameParameter = mergeToNewName != null ?
                new ObjectParameter("mergeToNewName", mergeToNewName) :
                new ObjectParameter("mergeToNewName", typeof(string));

            var mergeToNewSearchNameParameter = mergeToNewSearchName != null ?
                new ObjectParameter("mergeToNewSearchName", mergeToNewSearchName) :
                new ObjectParameter("mergeToNewSearchName", typeof(string));

            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction<MergeResult>("MergeTags", mergeToTagIdParameter, sourceTagIdListParameter, mergeToNewNameParameter, mergeToNewSearchNameParameter);
        }
    }
}
