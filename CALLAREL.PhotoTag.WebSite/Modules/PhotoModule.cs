/*
 * Exposes a JSON photo API as Nancy routes that are registered in the constructor: keyword or date
 * search, lookup by id, paged browsing, and reading or replacing a photo's tags. Each GET handler
 * checks its query or route values first. On bad input it answers 400 with a message. Otherwise it
 * calls the photo or tag repository, copies the result into a DTO wrapper and sets 500 if the
 * repository reported errors. Before searching, keywords pass through two static helpers in a
 * fixed order: quote detection first, then date-range rewriting.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using CALLAREL.PhotoTag.WebSite.Models;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Data.Interfaces;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dto = CALLAREL.PhotoTag.Dto;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    public class PhotoModule : NancyModule
    {
        /// <summary>
        /// Both repositories are fetched once per module instance in the constructor and shared by
        /// every route handler below.
        /// </summary>
        IPhotoRepository _photoRepository;
        ITagRepository _tagRepository;

        /// <summary>
        /// When login is required, RequiresAuthentication is applied before any route is
        /// registered, so it guards every route in this module.
        /// </summary>
        public PhotoModule(IWebSiteConfiguration webConfiguration, IServiceConfiguration2 serviceConfiguration, IWebRepositoryManager repositoryManager)
        {
            // This checks incoming requests for authentication
            if (webConfiguration.Section.RequireLogin)
                this.RequiresAuthentication();

            _photoRepository = repositoryManager.GetRepository<PhotoRepository, Photo>(false, true, true);
            // The repository gets the configured noise words so that SearchPhotos can use them
            // when it handles keywords.
            _photoRepository.SearchNoiseWords = serviceConfiguration.SearchNoiseWords;
            _tagRepository = repositoryManager.GetRepository<TagRepository, Tag>(false, true, true);


            /* 
             * Method	Path                                            Action
             * GET      /api/photos/search/                             Search for photos
             * GET      /api/photos/{photoId}                           Retrieve photo by id 
             * GET      /api/photos?start=1&count=50                    Browse through all photos 
             * GET      /api/photos/{photoId}/tags                      Get the tags of a photo
             * 
             * PUT      /api/photos/{photoId}/tags                      Accept tag(s) for this image.
             * 
             */
            /// Search for photo(s) using keyword string(s) and/or date.
            Get["/api/photos/search/"] = parameters =>
            {
                // Defaults are used when a query value is absent or not an integer: start 1, count
                // 100 and empty keywords.
                int start = 1;
                int count = 100;
                string keywords = "";

                if (Request.Query.start.HasValue && Int32.TryParse(Request.Query.start, out start)) start = Request.Query.start;
                if (Request.Query.keywords.HasValue) keywords = Request.Query.keywords;

                if (Request.Query.count.HasValue && Int32.TryParse(Request.Query.count, out count))
                    count = Request.Query.count;

                Dto.DataListResult<Photo, Dto.Photo> results = new Dto.DataListResult<Photo, Dto.Photo>();
                HttpStatusCode ResultCode = HttpStatusCode.OK;

                SearchType type = SearchType.Any;
                // Type is matched case-insensitively against SearchType. A missing type keeps Any,
                // while a value that is present but unknown gives 400.
                if (Request.Query.type.HasValue && !Enum.TryParse<SearchType>(Request.Query.type.ToString(), true, out type))
                {
                    results.Message = "Type must be 'Any', 'All', or 'Exact'.";
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else if (start < 1 || count < 1)
                {
                    results.Message = "Start and Count query parameters must be greater than zero.";
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else
                {
                    PagingCriteria paging = new PagingCriteria { StartRecord = start, TakeCount = count };

                    // The quote check runs before the date check, so a quoted date range such as
                    // "2012-2013" is first marked Exact and then rewritten to Date.
                    keywords = AdjustForQuotedSearch(keywords, ref type);
                    keywords = AdjustForDatedSearch(keywords, ref type);

                    var result = _photoRepository.SearchPhotos(keywords, paging, type);

                    if (!result.NoErrors) ResultCode = HttpStatusCode.InternalServerError;

                    // The "Tags" argument is passed to the DTO conversion along with the
                    // repository result.
                    results.FromRepositoryResultList(result, "Tags");
                }

                return Response.AsJson(results, ResultCode);
            };

            Get["/api/photos/{photoId}"] = parameters =>
            {
                Dto.DataResult<Photo, Dto.Photo> results = new Dto.DataResult<Photo, Dto.Photo>();
                HttpStatusCode ResultCode = HttpStatusCode.OK;

                int photoId;
                // A non-numeric id gives 400, and NoErrors is cleared on the wrapper so clients
                // see the failure in the body too.
                if (!Int32.TryParse(parameters.photoId, out photoId))
                {
                    results.Message = "A valid photo Id is required.";
                    results.NoErrors = false;
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else if (photoId < 1)
                {
                    results.NoErrors = false;
                    results.Message = "PhotoId must be greater than 0.";
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else
                {
                    // Loads the matching photo with its Tags included.
                    var result = _photoRepository.Single(p => p.PhotoId == photoId, "Tags");

                    if (!result.NoErrors) ResultCode = HttpStatusCode.InternalServerError;
                    // This check runs after the error check, so a failed lookup with no value ends
                    // as 404 rather than 500.
                    if (!result.HasValue) ResultCode = HttpStatusCode.NotFound;

                    results.FromRepositoryResultSingle(result, "Tags");
                }

                return Response.AsJson(results, ResultCode);
            };

            Get["/api/photos"] = parameters =>
            {
                // An absent value falls back to the default (1 or 100). A value that is present
                // but not an integer becomes 0, so "?start=abc" fails the range check below with
                // 400.
                int start = (!Request.Query.start.HasValue) ? 1 : ((string)Request.Query.start).IsInteger() ? (int)(Request.Query.start) : 0;
                int count = (!Request.Query.count.HasValue) ? 100 : ((string)Request.Query.count).IsInteger() ? (int)(Request.Query.count) : 0;

                Dto.DataListResult<Photo, Dto.Photo> results = new Dto.DataListResult<Photo, Dto.Photo>();
                HttpStatusCode ResultCode = HttpStatusCode.OK;

                if (start < 1 || count < 1)
                {
                    results.NoErrors = false;
                    results.Message = "Start and Count query parameters must be greater than zero.";
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else
                {
                    // Browsing is paged and ordered newest first by DateTaken.
                    PagingCriteria paging = new PagingCriteria { StartRecord = start, TakeCount = count, SortBy = "DateTaken", SortDirection = "DESC" };

                    Expression<Func<Photo, bool>> criteria = PredicateBuilder.True<Photo>();
                    // Starting from an always-true predicate, the filter keeps only photos whose
                    // WebFilesReady flag is true.
                    criteria = PredicateBuilder.And<Photo>(criteria, p => p.WebFilesReady == true);

                    var result = _photoRepository.Find(criteria, paging);

                    results.FromRepositoryResultList(result);

                    if (!result.NoErrors) ResultCode = HttpStatusCode.InternalServerError;
                }

                return Response.AsJson(results, ResultCode);
            };

            Get["/api/photos/{photoId}/tags"] = parameters =>
            {
                Dto.DataListResult<Tag, Dto.Tag> results = new Dto.DataListResult<Tag, Dto.Tag>();
                HttpStatusCode ResultCode = HttpStatusCode.OK;

                int photoId;
                if (!Int32.TryParse(parameters.photoId, out photoId))
                {
                    results.Message = "A valid photo Id is required.";
                    results.NoErrors = false;
                    ResultCode = HttpStatusCode.BadRequest;
                }
                else
                {

                    // Finds the photo's tags by querying tags whose Photos collection contains the
                    // id, with Photos included. An id that matches no photo gives an empty list
                    // with status 200.
                    var result = _tagRepository.Find(t => t.Photos.Any(p => p.PhotoId == photoId), "Photos");

                    if (!result.NoErrors) ResultCode = HttpStatusCode.InternalServerError;

                    results.FromRepositoryResultList(result);
                }

                return Response.AsJson(results, ResultCode);
            };

            Put["/api/photos/{photoId}/tags"] = parameters =>
            {
                // The request body is bound as a list of tag DTOs, and the Photos property is
                // excluded from binding.
                var tags = this.Bind<List<Dto.Tag>>("Photos");
                int photoId = parameters.photoId;

                // Only the tag ids from the body are used. They are applied to a list holding just
                // this photo.
                var result = _tagRepository.UpdatePhotoTags(new List<int> { photoId }, tags.Select(t => t.Id).ToList(), new List<int>());

                HttpStatusCode ResultCode = result.NoErrors ? HttpStatusCode.Accepted : HttpStatusCode.InternalServerError;

                // No body is returned, only 202 Accepted on success or 500.
                return ResultCode;
            };
        }

        /// <summary>
        /// Keywords wrapped in double quotes switch the search to Exact and have their quotes
        /// stripped, so "\"red car\"" becomes "red car". Any other input comes back as it was.
        /// </summary>
        static string AdjustForQuotedSearch(string keywords, ref SearchType type)
        {
            if (keywords.StartsWith("\"") && keywords.EndsWith("\""))
            {
                type = SearchType.Exact;
                keywords = keywords.Trim('"');
            }

            return keywords;
        }

        /// <summary>
        /// Rewrites date-like keywords into a "from-to" string and sets type to Date. A single
        /// parsable date fills both ends, so "5/4/2013" becomes "5/4/2013-5/4/2013". Input with a
        /// dash is split, and the first two pieces are taken as the lower and upper bounds.
        /// </summary>
        static string AdjustForDatedSearch(string keywords, ref SearchType type)
        {
            DateTime parsedDate;
            var dates = new string[] { null, null };

            if (DateTime.TryParse(keywords, out parsedDate))
            {
                type = SearchType.Date;
                dates[0] = keywords;
                dates[1] = keywords;
            }
            else if (keywords.Contains("-"))
            {
                int dateindex = 1;
                // Each piece may be a full m/d/y date, month/year or a bare year. Month/year is
                // padded to day 1, so "3/2014-6/2014" becomes "3/1/2014-6/1/2014". A bare year is
                // padded to January 1, so "2012-2013" becomes "1/1/2012-1/1/2013".
                foreach (var datePart in keywords.Split('-').Take(2))
                {
                    var parts = datePart.Split('/');
                    string tryDate = null;
                    if (parts.Length == 3 && parts[0].IsInteger() && parts[1].IsInteger() && parts[2].IsInteger())
                    {
                        if (DateTime.TryParse(datePart, out parsedDate))
                        {
                            dates[dateindex - 1] = datePart;
                        }
                    }
                    else if (parts.Length == 2 && parts[0].IsInteger() && parts[1].IsInteger())
                    {
                        tryDate = string.Format("{0}/1/{1}", parts[0], parts[1]);
                        if (DateTime.TryParse(tryDate, out parsedDate)) dates[dateindex - 1] = tryDate;
                    }
                    else if (parts.Length == 1 && parts[0].IsInteger())
                    {
                        tryDate = string.Format("1/1/{0}", parts[0]);
                        if (DateTime.TryParse(tryDate, out parsedDate)) dates[dateindex - 1] = tryDate;
                    }
                    // Pieces that fail to parse leave their slot null. The index still advances,
                    // so a piece that parses always lands in the slot that matches its position.
                    dateindex++;
                }
            }

            // If at least one bound parsed, the output keeps the dash and leaves the missing side
            // empty, so "2012-foo" becomes "1/1/2012-". With no bound at all, the keywords and
            // type come back unchanged.
            if (dates[0] != null || dates[1] != null)
            {
                keywords = string.Format("{0}-{1}", dates[0] ?? "", dates[1] ?? "");
                type = SearchType.Date;
            }

            return keywords;
        }
    }
}
