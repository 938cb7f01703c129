/*
 * Wraps a repository list result with a total hit count alongside the DTO list that DataResult
 * builds.
 */
using System;
using System.Linq;
using CALLAREL.PhotoTag.Data.Repositories;

namespace CALLAREL.PhotoTag.Dto
{
    public class DataListResult<T1, T2> : DataResult<T1, T2> where T2 : IDto<T1>, new()
    {
        public DataListResult()
        {
        }

        public DataListResult(RepositoryResultList<T1> resultList, params string[] includes)
            : base(resultList, new string[] { })
        {
            TotalHits = resultList.TotalItemCount;
            FromRepositoryResultList(resultList, includes);
        }


        public void FromRepositoryResultList(RepositoryResultList<T1> resultList, params string[] includes)
        {
            // TotalHits is taken from the repository only when it is not already set, so a value
            // the caller assigned is kept.
            if (!TotalHits.HasValue)
            {
                TotalHits = resultList.TotalItemCount;
            }

            if (!resultList.ListIsNullOrEmpty)
            {
                // The count is raised to the number of returned items when it is smaller: a
                // TotalItemCount of 3 with 5 entities gives 5. A null TotalHits compares false and
                // stays null.
                if (TotalHits < resultList.PhotoTagEntities.Count() && TotalHits.HasValue)
                {
                    TotalHits = resultList.PhotoTagEntities.Count();
                }
            }

            base.FromRepositoryResultList(resultList, includes);
        }

        public int? TotalHits { get; set; }

    }
}
