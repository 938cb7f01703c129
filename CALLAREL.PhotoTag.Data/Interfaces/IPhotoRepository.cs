/*
 * Adds keyword, date and exact-tag photo search, per-partician photo counts and an active-record
 * count to the generic Photo repository.
 */
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using System.Collections.Generic;
using CALLAREL.PhotoTag.Data.Helpers;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface IPhotoRepository : IRepository<Photo>
    {
        RepositoryResultList<Photo> SearchPhotos(string keywords, SearchType searchType = SearchType.Any);
        RepositoryResultList<Photo> SearchPhotos(string keywords, PagingCriteria pagingCriteria, SearchType searchType = SearchType.Any);
        RepositoryResultList<ParticianStat> GetParticianPhotoCounts();
        int GetActiveRecordCount();

        /// <summary>
        /// PhotoRepository drops words found in this set, ignoring case, before passing keywords to
        /// a search.
        /// </summary>
        HashSet<string> SearchNoiseWords { get; set; }
    }
}
