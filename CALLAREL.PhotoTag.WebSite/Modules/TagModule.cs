/*
 * Exposes a REST API for photo tags over Nancy. It covers keyword search and a full tag cloud,
 * copying and merging tags, reading and changing the tags on a batch of photos, and plain create,
 * read, update and delete. The constructor registers every route as a lambda that closes over the
 * configuration and one tag repository, which is fetched before any route is added. Each handler
 * reads or binds the request, answers 400 for bad input, calls the repository, and answers 500
 * when the repository result reports errors. Whenever a tag name is set, its search name is
 * derived by stripping the configured noise words.
 */
using Nancy;
using Nancy.ModelBinding;
using Nancy.Security;
using CALLAREL.PhotoTag.Data.Interfaces;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Dto;
using CALLAREL.PhotoTag.WebSite.Infrastructure;
using CALLAREL.PhotoTag.WebSite.Models;
using System.Linq;
using Tag = CALLAREL.PhotoTag.Domain.Tag;

namespace CALLAREL.PhotoTag.WebSite.Modules
{
    /// <summary>
    /// All behaviour lives in route lambdas built by the constructor, plus the SetTagId helper used
    /// by the batch tag update.
    /// </summary>
    public class TagModule : NancyModule
    {

        #region Constructor

        public TagModule(
            IServiceConfiguration2 serviceConfiguration,
            IWebSiteConfiguration webConfiguration,
            IWebRepositoryManager repositoryManager)
        {
            _config = serviceConfiguration;

            // Guards the lookup-then-write steps in the update and delete handlers, so a Single
            // lookup and the Update or Delete that follows it on this instance don't interleave
            // with another locked block.
            _locker = new object();

            // RequiresAuthentication adds a check to every route of this module, so with login
            // required no handler below runs for an unauthenticated request.
            if (webConfiguration.Section.RequireLogin)
            {
                this.RequiresAuthentication();
            }

            // Fetched once and shared by every handler and by SetTagId; the three flags are passed
            // through as given.
            _tagRepository = repositoryManager.GetRepository<TagRepository, Tag>(false, true, true);

            #region Rest Api: Tag

            // Search
            Get["/api/tags/search/{keywords}"] = parameters =>
            {
                string keywords = parameters.keywords;

                // Search and cloud call the same GetTagStats, with a path keyword here and null
                // there.
                var results = _tagRepository.GetTagStats(keywords);

                // On error only the status code is sent and the repository message is dropped; on
                // success the whole result object is serialized.
                if (!results.NoErrors)
                {
                    return HttpStatusCode.InternalServerError;
                }

                return Response.AsJson(results, HttpStatusCode.OK);
            };

            // Tags
            // In future, this may be paged. However there shouldn't be too many tags.
            Get["/api/tags/cloud"] = parameters =>
            {
                // Unpaged, so the response grows with the number of tags stored.
                var result = _tagRepository.GetTagStats(null);

                if (!result.NoErrors)
                {
                    return HttpStatusCode.InternalServerError;
                }

                return Response.AsJson(result, HttpStatusCode.OK);
            };

            // Copy
            Post["/api/tags/copier"] = parameters =>
            {
                var result = new DataResult<Tag, Dto.Tag>();
                var status = HttpStatusCode.OK;

                // The checks below run in order and report only the first failure, so a body with
                // id 0 and an empty name gets "Invalid tag id."
                var copyInfo = this.Bind<TagCopyInfo>();

                if (copyInfo == null)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid copy info body.";
                }
                else if (copyInfo.SourceTagId < 1)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid tag id.";
                }
                else if (string.IsNullOrEmpty(copyInfo.NewTagName))
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid tag name.";
                }
                else
                {
                    // The source is identified by id alone; the copy's name and its noise-stripped
                    // search name come from the request.
                    var source = new Tag { TagId = copyInfo.SourceTagId };

                    var domainTag = new Tag
                    {
                        TagName = copyInfo.NewTagName,
                        TagSearchName = Util.RemoveNoiseWords(_config.Section.SearchNoiseWordList, copyInfo.NewTagName)
                    };

                    var repResult = _tagRepository.CopyTag(source, domainTag);

                    if (!repResult.NoErrors)
                    {
                        status = HttpStatusCode.InternalServerError;
                        result.Message = repResult.Message;
                    }
                    else
                    {
                        // On success the response data is filled from the single entity the copy
                        // returned.
                        result.FromRepositoryResultSingle(repResult);
                    }
                }

                return Response.AsJson(result, status);
            };

            // Merge
            Put["/api/tags/merger"] = parameters =>
            {
                var result = new ResponseWrapper();
                var status = HttpStatusCode.OK;

                var mergeInfo = this.Bind<TagMergeInfo>();

                if (mergeInfo == null)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid merge info body.";
                }
                else if (mergeInfo.SourceTagIds.Count < 2)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = string.Format(
                        "More than one source tag ids were expected. {0} were passed.",
                        mergeInfo.SourceTagIds.Count);
                }
                else
                {
                    // The first id is the primary and takes the new name; for SourceTagIds [5, 8,
                    // 9], tag 5 is renamed and [8, 9] go to MergeTags as the secondary list.
                    var primary = new Tag
                    {
                        TagId = mergeInfo.SourceTagIds.First(),
                        TagName = mergeInfo.NewTagName,
                        TagSearchName = Util.RemoveNoiseWords(_config.Section.SearchNoiseWordList, mergeInfo.NewTagName)
                    };

                    var secondaryList = mergeInfo.SourceTagIds.Skip(1).ToList();

                    var repResult = _tagRepository.MergeTags(primary, secondaryList);

                    if (!repResult.NoErrors)
                    {
                        status = HttpStatusCode.InternalServerError;
                        result.Message = repResult.Message;
                    }
                    else
                    {
                        // The merged entity goes into the wrapper as it is, unlike the copy route,
                        // which maps through FromRepositoryResultSingle.
                        result.Data = repResult.Entity;
                        result.NoErrors = true;
                    }
                }

                return Response.AsJson(result, status);
            };

            // Select all tags for a photo, batch
            Get["/api/tags/tagger"] = parameters =>
            {
                // The ids come from the query string and are parsed by Util.ConvertValueList. A
                // missing parameter, or one that parses to no ids, gets 400 before the repository
                // is called.
                if (!Request.Query.photoIds.HasValue)
                {
                    return HttpStatusCode.BadRequest;
                }

                var photoIds = Util.ConvertValueList((string)Request.Query.photoIds);

                if (photoIds.Count == 0)
                {
                    return HttpStatusCode.BadRequest;
                }

                var allResult = _tagRepository.GetPhotoTags(photoIds);

                // BatchSelectTags pairs the requested ids with the repository result, and its
                // NoErrors decides whether the reply is 500.
                var result = new BatchSelectTags(photoIds, allResult);

                var status = HttpStatusCode.OK;

                if (!result.NoErrors)
                {
                    status = HttpStatusCode.InternalServerError;
                }

                return Response.AsJson(result, status);
            };

            // Update all selected tags for a photo, batch
            Put["/api/tags/tagger"] = parameters =>
            {
                var update = this.Bind<BatchUpdateTags>();

                // Both the photo list and the tag list need at least one entry.
                if (update.PhotoIds.Count < 1 || update.Tags.Count < 1)
                {
                    return HttpStatusCode.BadRequest;
                }

                // A tag with neither an id nor a name can't be resolved by SetTagId, so it is
                // rejected before any tag gets created.
                if (update.Tags.Any(t => t.Id == 0 && string.IsNullOrEmpty(t.Name)))
                {
                    return HttpStatusCode.BadRequest;
                }

                // A successful update answers 202 Accepted rather than 200.
                var status = HttpStatusCode.Accepted;

                // Ensure tag ids are populated
                foreach (var tag in update.Tags.Where(t => t.Id == 0))
                {
                    // SetTagId writes the found or new id into the bound TagState, so
                    // GetAddedTagIds and GetRemovedTagIds see real ids. Tags it adds stay added
                    // even if a later SetTagId throws or UpdatePhotoTags fails.
                    SetTagId(tag);
                }

                // Perform actual add/remove
                var repResult = _tagRepository.UpdatePhotoTags(update.PhotoIds, update.GetAddedTagIds(), update.GetRemovedTagIds());

                // The repository result is serialized in both cases, so a 500 reply still carries
                // its contents.
                if (!repResult.NoErrors)
                {
                    status = HttpStatusCode.InternalServerError;
                }

                return Response.AsJson(repResult, status);
            };

            // Test
            Get["/api/test"] = parameters =>
            {
                // Returns a fixed sample BatchUpdateTags without touching the repository, and lets
                // Nancy choose its serialization.
                return new BatchUpdateTags
                {
                    PhotoIds = new System.Collections.Generic.List<int> { 1, 2, 3 },
                    Tags = new System.Collections.Generic.List<TagState> { new TagState { Id = 11, Checked = true }, new TagState { Id = 22, Checked = false }, new TagState { Id = 33, Checked = true } }
                };
            };

            // Read all
            Get["/api/tags/"] = parameters =>
            {
                var result = new DataListResult<Tag, Dto.Tag>();
                var status = HttpStatusCode.OK;

                var repResult = _tagRepository.GetAll();

                if (!repResult.NoErrors)
                {
                    status = HttpStatusCode.InternalServerError;
                }

                // Mapping runs even after an error, so a 500 reply still carries whatever the list
                // result holds.
                result.FromRepositoryResultList(repResult);

                return Response.AsJson(result, status);
            };

            // Create
            Post["/api/tags/"] = parameters =>
            {
                var result = new DataResult<Tag, Dto.Tag>();
                var status = HttpStatusCode.OK;

                // "Photos" is excluded from binding, so a Photos list in the body is ignored.
                var dtoTag = this.Bind<Dto.Tag>("Photos");
                Tag domainTag = null;

                if (dtoTag == null)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid tag format.";
                }
                else
                {
                    domainTag = dtoTag.ToEntity();

                    // Any search name sent by the client is replaced by one derived from TagName.
                    domainTag.TagSearchName = Util.RemoveNoiseWords(_config.Section.SearchNoiseWordList, domainTag.TagName);

                    var repResult = _tagRepository.Add(domainTag);

                    if (!repResult.NoErrors)
                    {
                        status = HttpStatusCode.InternalServerError;
                        result.Message = repResult.Message;
                    }
                    
                    result.FromRepositoryResult(repResult);
                    // Data is the TagId read from the entity after Add.
                    result.Data = domainTag.TagId;
                }

                return Response.AsJson(result, status);
            };

            // Update
            Put["/api/tags/"] = parameters =>
            {
                var result = new DataResult<Tag, Dto.Tag>();
                var status = HttpStatusCode.OK;
                
                var dtoTag = this.Bind<Dto.Tag>("Photos");

                if (dtoTag == null)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Invalid tag body.";
                }
                else
                {
                    // The lookup by the body's id and the write that follows run under one lock on
                    // this instance.
                    lock (_locker)
                    {
                        var tagRepResult = _tagRepository.Single(t => t.TagId == dtoTag.Id);

                        // An error sets 500, but the HasValue check below still runs on its own.
                        // If nothing matches and there is no error, the reply stays 200 with no
                        // update.
                        if (!tagRepResult.NoErrors)
                        {
                            status = HttpStatusCode.InternalServerError;
                            result.Message = tagRepResult.Message;
                        }

                        if (tagRepResult.HasValue)
                        {
                            // Only the name and search name change; every other field of the
                            // stored entity is written back as it was read.
                            tagRepResult.Entity.TagName = dtoTag.Name;

                            // As name changed, update search terms
                            tagRepResult.Entity.TagSearchName = Util.RemoveNoiseWords(_config.Section.SearchNoiseWordList, dtoTag.Name);

                            var updateRepResult = _tagRepository.Update(tagRepResult.Entity);

                            result.FromRepositoryResult(updateRepResult);
                        }
                    }
                }

                return Response.AsJson(result, status);
            };

            // Delete
            Delete["/api/tags/{tagId}"] = parameters =>
            {
                var result = new DataResult<Tag, Dto.Tag>();
                var status = HttpStatusCode.OK;

                // Without a tagId segment the handler skips the repository and falls through to
                // the 400 reply at the end.
                if (!parameters.tagId.HasValue)
                {
                    status = HttpStatusCode.BadRequest;
                    result.Message = "Tag id is required.";
                }
                else
                {
                    lock (_locker)
                    {
                        // The dynamic path value is converted to int before the lookup lambda
                        // captures it.
                        int tagId = parameters.tagId;

                        var tagRepResult = _tagRepository.Single(t => t.TagId == tagId);

                        if (!tagRepResult.NoErrors)
                        {
                            status = HttpStatusCode.InternalServerError;
                            result.Message = tagRepResult.Message;
                        }

                        // Delete is called only when the lookup found an entity; a missing tag
                        // leaves status 200 and an empty result.
                        if (tagRepResult.HasValue)
                        {
                            var deleteRepResult = _tagRepository.Delete(tagRepResult.Entity);

                            result.FromRepositoryResult(deleteRepResult);
                        }
                    }

                    // Only the found or not-found paths return here; the last return is reached
                    // only when the id is missing.
                    return Response.AsJson(result, status);
                }

                return Response.AsJson(result, status);
            };

            #endregion

        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Resolves a TagState that has only a name into a tag id, reusing an existing tag or
        /// creating one. It changes the TagState in place and is called only by the batch update
        /// handler, before the ids are read.
        /// </summary>
        private void SetTagId(TagState tag)
        {
            // First look for a case insensitive match
            // (This is not precisely how the ui inserts tags, but implements the same constraint.)
            var searchRep = _tagRepository.Find(t => t.TagName.ToUpper() == tag.Name.ToUpper());

            if (searchRep.NoErrors)
            {
                if (searchRep.PhotoTagEntities.Count() > 0)
                {
                    // When several stored names differ only by case, the first match returned by
                    // Find is taken.
                    tag.Id = searchRep.PhotoTagEntities.First().TagId;
                }
                else
                {
                    // A new tag gets the requested spelling and a noise-stripped search name, as
                    // the create route does.
                    var newTag = new Tag { TagName = tag.Name, TagSearchName = Util.RemoveNoiseWords(_config.Section.SearchNoiseWordList, tag.Name) };

                    _tagRepository.Add(newTag);

                    // TagId is read from the entity after Add, so it is only meaningful if the
                    // repository fills in the generated key. A failed Add throws.
                    tag.Id = newTag.TagId;
                }
            }
            else
            {
                // A failed lookup stops the update, as a failed Add does.
                throw new System.InvalidOperationException(searchRep.Message);
            }
        }
        #endregion

        #region Data

        /// <summary>
        /// Read for SearchNoiseWordList whenever a tag name is set.
        /// </summary>
        IServiceConfiguration2 _config;
        /// <summary>
        /// Set once in the constructor and used by every route and by SetTagId.
        /// </summary>
        ITagRepository _tagRepository;
        object _locker;

        #endregion

    }
}
