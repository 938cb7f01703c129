using System.Collections.Generic;
using System.Linq;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    /// <summary>
    /// A simple wrapper class to hold the results of an action and some meta data about the call.
    /// This is a basic object.
    /// </summary>
    public class RepositoryResult
    {
        public bool NoErrors { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// A simple wrapper class to hold the results of an action and some meta data about the call.
    /// This class is used to list results in a RepositoryResultList.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RepositoryResultList<T> : RepositoryResult
    {
        /// <summary>
        /// Despite the name, this holds whatever T is. It may be a deferred query, so Count() or
        /// enumeration can hit the database.
        /// </summary>
        public IEnumerable<T> PhotoTagEntities { get; set; }
        /// <summary>
        /// True for null as well as for an empty list. Counting enumerates the sequence.
        /// </summary>
        public bool ListIsNullOrEmpty
        {
            get
            {
                if (PhotoTagEntities == null || PhotoTagEntities.Count() == 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Set only where the code computes it; otherwise it stays 0.
        /// </summary>
        public int TotalItemCount { get; set; }
    }

    /// <summary>
    /// A simple wrapper class to hold the results of an action and some meta data about the call.
    /// This class is used to list results in a RepositoryResultSingle.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RepositoryResultSingle<T> : RepositoryResult
    {
        public T Entity { get; set; }
        public bool HasValue
        {
            get
            {
                if (this.Entity == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }

}
