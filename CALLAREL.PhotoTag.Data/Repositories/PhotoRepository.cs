using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using CALLAREL.PhotoTag.Data.Cache;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Interfaces;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    /// <summary>
    /// This is a simple repository that manages objects of type Photo.
    /// </summary>
    public class PhotoRepository : Repository<Photo>, IPhotoRepository
    {
        /// <summary>
        /// One cache instance per repository, so cached keyword results are shared by every search
        /// made through this instance.
        /// </summary>
        private PhotoSearchCache _cache;

        public PhotoRepository()
        {
            _cache = new PhotoSearchCache();
            // Starts empty, so no word is dropped until a caller fills this set.
            SearchNoiseWords = new HashSet<string>();
        }

        public PhotoRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave)
            : base(dataContext, validateEntitesOnSave)
        {
            _cache = new PhotoSearchCache();
            SearchNoiseWords = new HashSet<string>();
        }

        /// <summary>
        /// This is a complicated method and could use some refactoring as there are a lot of things
        /// going on with the search keywords and the search types. Things kind of grew as I was building 
        /// the search engine. It should still be understandable.
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="pagingCriteria"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public RepositoryResultList<Photo> SearchPhotos(string keywords, PagingCriteria pagingCriteria, SearchType searchType = SearchType.Any)
        {
            var results = new RepositoryResultList<Photo>();

            // Without paging criteria the defaults are used, which take every match.
            pagingCriteria = pagingCriteria ?? new PagingCriteria();

            // empty search, we just return one page of records
            if (string.IsNullOrEmpty(keywords) || keywords.ToUpper() == "[NONE]")
            {
                return PerformBlankSearch(pagingCriteria);
            }

            // the key needs to be specific to the repo
            var cacheKey = string.Format("PhotoSearch-{0}-{1}", keywords, searchType);

            results = _cache.Get(cacheKey);

            // A null result means a cache miss, or an entry that has expired after ten idle
            // minutes.
            if (results == null)
            {
                results = new RepositoryResultList<Photo>();
                try
                {
                   
                    switch (searchType)
                    {
                        case SearchType.Any:
                        case SearchType.All:
                            {
                                // -- set default n keywords
                                string keyword1 = null;
                                string keyword2 = null;
                                string keyword3 = null;

                                // Slots the parse can't fill stay null and are passed to the
                                // stored procedure as null.
                                this.ParseKeywords(keywords, ref keyword1, ref keyword2, ref keyword3);

                                if (searchType == SearchType.Any)
                                {
                                    // an "ANY" search returns photos matching any of the keywords
                                    results.PhotoTagEntities = Context.SearchPhotosAny(keyword1, keyword2, keyword3).ToList();  // just execution of sp
                                }
                                else
                                {
                                    results.PhotoTagEntities = Context.SearchPhotosAll(keyword1, keyword2, keyword3).ToList();  // just execution of sp
                                }

                                results.NoErrors = true;
                                results.TotalItemCount = results.PhotoTagEntities.Count();

                                // This is always true here, because a failure jumps to the catch
                                // block, so failed searches are never cached.
                                if (results.NoErrors)
                                {
                                    // The ten-minute span is passed as the sliding expiry, so each
                                    // hit extends the entry's life.
                                    _cache.Add(cacheKey, results, new TimeSpan(0, 10, 0));
                                }

                                break;
                            }
                        case SearchType.Date:
                            {
                                // This overwrites the caller's sort, so date results are always
                                // newest first.
                                pagingCriteria.SortBy = "DateTaken";
                                pagingCriteria.SortDirection = "DESC";
                                DateTime startDate = DateTime.MinValue;
                                DateTime endDate = DateTime.Now;

                                // The keywords must hold a dash with at least one side present,
                                // e.g. "2014/01-" or "-2014/03".
                                if (!keywords.Contains("-") || keywords == "-")
                                {
                                    throw new FormatException("A date search must have valid dates in the keywords separated by a dash, or a " +
                                        "valid date and an empty string separated by a dash. An empty string on the left side of dash will set a " +
                                        "start date to DateTime.Min and an empty string on the right side of dash will set end date to today's date.");
                                }

                                // Only the first two pieces are read. A date written with dashes
                                // would itself be split.
                                var startEndDates = keywords.Split('-');

                                if (!string.IsNullOrWhiteSpace(startEndDates[0]))
                                {
                                    // If parsing fails, startDate is left at DateTime.MinValue,
                                    // meaning no lower bound.
                                    DateTime.TryParse(startEndDates[0], out startDate);
                                }

                                if (!string.IsNullOrWhiteSpace(startEndDates[1]))
                                {
                                    // If parsing fails, TryParse sets endDate to
                                    // DateTime.MinValue, so no photo can match.
                                    if (DateTime.TryParse(startEndDates[1], out endDate))
                                    {
                                        // This stretches the end to the close of its month.
                                        // "2014/03" parses to Mar 1 00:00 and becomes Mar 31
                                        // 23:59.
                                        endDate = endDate.AddMonths(1).AddMinutes(-1);
                                    }
                                }

                                results = Find(p => p.WebFilesReady == true &&
                                    p.DateTaken >= startDate &&
                                    p.DateTaken <= endDate, pagingCriteria, "Tags");

                                // Materializes the page so the query doesn't run again each time
                                // the list is enumerated.
                                results.PhotoTagEntities = results.PhotoTagEntities.ToList();
                                break;
                            }
                        case SearchType.Exact:
                            {
                                pagingCriteria.SortBy = "DateTaken";
                                pagingCriteria.SortDirection = "DESC";

                                // The match ignores case by upper-casing both the stored tag and
                                // the keywords. The whole keyword string is treated as a single
                                // tag name.
                                results = Find(p => p.WebFilesReady == true && p.Tags.Any(t => t.TagName.ToUpper() == keywords.ToUpper()), pagingCriteria, "Tags");
                                results.PhotoTagEntities = results.PhotoTagEntities.ToList();
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    results.NoErrors = false;
                    results.Message = ex.Message;
                }
            }

            // a little hacked in here for the time being until we figure out how to implement paging better at the data service tier level.
            // when we search using any/all (stored procedure) we page/take in this method with a cache hit
            // when we search using Date, we still need to page (take) and it's out of scope for the cache hit.  This is not ROI code, it's more educational.
            // this code needs to eventually get typed as more like a "Services project" type of artifact.
            if (results.NoErrors)
            {
                // Only Any and All lists hold every match, so only they are paged here. The default
                // paging returns the full list.
                if ( ( searchType == SearchType.All ) || ( searchType == SearchType.Any) )
                {
                    var pagedPhotos = new RepositoryResultList<Photo>();

                    // take care of a null argument if sent into the controller method by providing a page 1.
                    var page = pagingCriteria.StartRecord > 0 ? pagingCriteria.StartRecord : 1;

                    pagedPhotos.PhotoTagEntities = results.PhotoTagEntities.Skip(page -1).Take(pagingCriteria.TakeCount);
                    pagedPhotos.NoErrors = true;
                    // The total is the full match count, not the page size, so callers can work
                    // out page links.
                    pagedPhotos.TotalItemCount = results.TotalItemCount;

                    return pagedPhotos;
                }
            }

            // On an error this returns NoErrors false with the exception message and no entities.
            return results;
        }

        /// <summary>
        /// Performs the blank search.
        /// </summary>
        /// <param name="pagingCriteria">The paging criteria.</param>
        /// <returns></returns>
        private RepositoryResultList<Photo> PerformBlankSearch(PagingCriteria pagingCriteria)
        {
            // empty search, we just return one page of records
            if (pagingCriteria.SortBy == null)
            {
                pagingCriteria.SortBy = "DateTaken";
            }

            if (pagingCriteria.SortDirection == null)
            {
                pagingCriteria.SortDirection = "DESC";
            }

            var results = Find(p => p.WebFilesReady == true, pagingCriteria);

            if (results.NoErrors && results.PhotoTagEntities != null)
            {
                results.PhotoTagEntities = results.PhotoTagEntities.ToList();
            }

            return results;
       }

        /// <summary>
        /// Performs the parsing of the keyword search words in method signature
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="word1"></param>
        /// <param name="word2"></param>
        /// <param name="word3"></param>
        private void ParseKeywords(string keywords, ref string word1, ref string word2, ref string word3)
        {
            var ourWords = this.GetNonNoiseKeywords(keywords);
            
            // We populate the three keywords to send to the stored proc because input parameters were hard coded into stored proc
            if (ourWords.Count >= 1)
            {
                word1 = ourWords.ElementAt(0);
            }
            if (ourWords.Count >= 2)
            {
                word2 = ourWords.ElementAt(1);
            }
            if (ourWords.Count >= 3)
            {
                word3 = ourWords.ElementAt(2);
            }
        }
        

        /// <summary>
        /// For the service layer to call the property set in the constructor
        /// </summary>
        /// <param name="keywords"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public RepositoryResultList<Photo> SearchPhotos(string keywords, SearchType searchType = SearchType.Any)
        {
            return this.SearchPhotos(keywords, null, searchType);
        }

        /// <summary>
        /// Counts all photos per WebFileDirectory, ordered by directory name, including photos
        /// whose web files aren't ready.
        /// </summary>
        public RepositoryResultList<ParticianStat> GetParticianPhotoCounts()
        {
            var results = new RepositoryResultList<ParticianStat>();
            try
            {
                // This query is deferred and runs when the list is enumerated. A database error
                // then surfaces outside this try block.
                results.PhotoTagEntities = from p in Context.Set<Photo>()
                                           group p by p.WebFileDirectory into g
                                           orderby g.Key
                                           select new ParticianStat { Partician = g.Key, PhotoCount = g.Count() };

                results.NoErrors = true;
            }
            catch (Exception ex)
            {
                results.NoErrors = false;
                results.Message = ex.GetBaseException().ToString();
            }

            return results;
        }

        public int GetActiveRecordCount()
        {
            // Counts only photos with WebFilesReady, the same filter the searches use.
            return Context.Set<Photo>().Where(p => p.WebFilesReady == true).Count();
        }

        /// <summary>
        /// Splits on single spaces, so a double space yields an empty word, which is kept unless
        /// the noise set contains "". Noise words match by current culture, ignoring case.
        /// </summary>
        private List<string> GetNonNoiseKeywords(string keywords)
        {
            var ourWords = new List<string>();

            foreach (var word in keywords.Split(' '))
            {
                if (!this.SearchNoiseWords.Any(w => w.Equals(word, StringComparison.CurrentCultureIgnoreCase)))
                {
                    ourWords.Add(word);
                }
            }

            return ourWords;
        }


        public HashSet<string> SearchNoiseWords { get; set; }
    }
}
