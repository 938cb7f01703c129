/*
 * Reads and changes tags through Entity Framework: per-tag counts of web-ready photos, the tags on
 * a set of photos, adding and removing tag links on photos, and merging or copying tags through
 * procedures on Context. Each method catches its own exceptions and reports the outcome in the
 * returned result's NoErrors and Message instead of throwing. UpdatePhotoTags, MergeTags and
 * CopyTag first look tags up with the inherited Single and act only when that lookup reports no
 * errors and finds an entity.
 */
using System;
using CALLAREL.PhotoTag.Data.Interfaces;
using System.Collections.Generic;
using CALLAREL.PhotoTag.Domain;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    public class TagRepository : Repository<Tag>, ITagRepository
    {
        public TagRepository() { }
        public TagRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave) : base(dataContext, validateEntitesOnSave) { }

        /// <summary>
        /// Pairs each tag with each of its photos and keeps only pairs whose photo has
        /// WebFilesReady true. A tag with no photos gets a null photo from DefaultIfEmpty, and that
        /// pair fails the filter, so such tags are not listed and every Count is at least 1.
        /// </summary>
        public RepositoryResultList<TagStat> GetTagStats(string keyword = null)
        {
            var result = new RepositoryResultList<TagStat>();

            try
            {
                if (string.IsNullOrEmpty(keyword))
                {
                    result.PhotoTagEntities = Context.Set<Tag>()
                    .SelectMany(t => t.Photos.DefaultIfEmpty(),
                        (t, p) => new { t, p })
                        .Where(pair => pair.p.WebFilesReady == true)
                        .GroupBy(g => new { g.t.TagId, g.t.TagName, g.t.TagSearchName },
                            gt => new { gt.t })
                        .Select(g => new TagStat
                        {
                            Id = g.Key.TagId,
                            Name = g.Key.TagName,
                            SearchName = g.Key.TagSearchName,
                            Count = g.Count(),
                        })
                    .OrderBy(t => t.Name)
                    .ToList();
                }
                else
                {
                    // The keyword filter upper-cases both sides, so matching ignores case and
                    // finds substrings. For example, "sea" matches the search name "Seaside".
                    result.PhotoTagEntities = Context.Set<Tag>()
                    .SelectMany(t => t.Photos.DefaultIfEmpty(),
                        (t, p) => new { t, p })
                        .Where(pair => pair.p.WebFilesReady == true && (pair.t.TagSearchName.ToUpper().Contains(keyword.ToUpper())))
                        .OrderBy(pair => pair.t.TagName)
                        .GroupBy(g => new { g.t.TagId, g.t.TagName, g.t.TagSearchName },
                            gt => new { gt.t })
                        .Select(g => new TagStat
                        {
                            Id = g.Key.TagId,
                            Name = g.Key.TagName,
                            SearchName = g.Key.TagSearchName,
                            Count = g.Count(),
                        })
                    .OrderBy(t => t.Name)
                    .ToList();
                }

                result.NoErrors = true;
            }
            catch (Exception ex)
            {
                result.NoErrors = false;
                // GetBaseException gives the innermost exception, and ToString includes its stack
                // trace in the message.
                result.Message = ex.GetBaseException().ToString();
            }

            return result;
        }

        public RepositoryResultList<Tag> GetPhotoTags(List<int> photoIds)
        {
            var result = new RepositoryResultList<Tag>();

            try
            {
                // Returns each tag linked to at least one of the given photos. Include loads each
                // tag's whole Photos collection, not just the matching photos. An empty id list
                // yields an empty result.
                result.PhotoTagEntities = Context.Set<Tag>()
                    .Where(t => t.Photos.Any(p => photoIds.Contains(p.PhotoId)))
                    .Include(p => p.Photos)
                    .ToList();

                result.NoErrors = true;
            }
            catch (Exception ex)
            {
                result.NoErrors = false;
                result.Message = ex.GetBaseException().ToString();
            }

            return result;
        }

        public RepositoryResult UpdatePhotoTags(List<int> photoIds, List<int> addTagIds, List<int> removeTagIds)
        {
            var result = new RepositoryResult();

            try
            {
                // Tags are loaded with the photos so the checks below run on the in-memory
                // collections. Ids with no matching photo are skipped without notice.
                var photos = Context.Set<Photo>().Where(p => photoIds.Contains(p.PhotoId)).Include(p => p.Tags).ToList();
                foreach (var photo in photos)
                {
                    foreach (int addTagId in addTagIds)
                    {
                        // Skips a tag the photo already has, so no duplicate link is added. Tag
                        // ids that Single cannot find are also skipped.
                        if (!photo.Tags.Any(t => t.TagId == addTagId))
                        {
                            var tagResult = Single(t => t.TagId == addTagId);
                            if (tagResult.NoErrors && tagResult.Entity != null)
                                photo.Tags.Add(tagResult.Entity);
                        }
                    }

                    // Removals run after additions for each photo. An id in both lists therefore
                    // ends up absent: tag 5 is added and then removed again.
                    foreach (int removeTagId in removeTagIds)
                    {
                        if (photo.Tags.Any(t => t.TagId == removeTagId))
                        {
                            var tagResult = Single(t => t.TagId == removeTagId);
                            if (tagResult.NoErrors && tagResult.Entity != null)
                                photo.Tags.Remove(tagResult.Entity);
                        }
                    }
                }

                // A single SaveChanges persists the changes for all photos together.
                Context.SaveChanges();
                result.NoErrors = true;
            }
            catch (Exception ex)
            {
                result.NoErrors = false;
                result.Message = ex.GetBaseException().ToString();
            }

            return result;
        }

        public RepositoryResultSingle<MergeResult> MergeTags(Tag targetTag, List<int> sourceTagIds)
        {
            // Keeps the target out of its own sources. This changes the caller's list in place.
            if (sourceTagIds.Contains(targetTag.TagId))
                sourceTagIds.Remove(targetTag.TagId);

            var result = new RepositoryResultSingle<MergeResult>();
            var tagResult = Single(t => t.TagId == targetTag.TagId);

            if (tagResult.NoErrors && tagResult.HasValue)
            {
                try
                {
                    // Source ids go to the procedure as one space-separated string, so [3, 7]
                    // becomes "3 7". The new name and search name come from the targetTag
                    // argument, not from the loaded entity. If the procedure returns no rows,
                    // Entity is null while NoErrors is still true.
                    result.Entity = Context.MergeTags(tagResult.Entity.TagId, string.Join(" ", sourceTagIds.ToArray()), targetTag.TagName, targetTag.TagSearchName).FirstOrDefault();

                    result.NoErrors = true;
                }
                catch (Exception ex)
                {
                    // NoErrors is not set on this path, and only the top-level exception message
                    // is kept.
                    LogError(ex);
                    result.Message = ex.Message;
                }
            }
            else
            {
                // Separates "not found" from a failed lookup, whose message is passed on.
                if (tagResult.NoErrors)
                    result.Message = string.Format("Target tag not found Id: {0}", targetTag.TagId);
                else
                    result.Message = tagResult.Message;
            }

            return result;
        }

        public RepositoryResultSingle<Tag> CopyTag(Tag sourceTag, Tag targetTag)
        {
            var result = new RepositoryResultSingle<Tag>();
            var tagResult = Single(t => t.TagId == sourceTag.TagId);

            if (tagResult.NoErrors && tagResult.HasValue)
            {
                try
                {
                    // Only the name fields of targetTag are used. The procedure's first returned
                    // row becomes the result's entity.
                    result.Entity = Context.CopyTag(tagResult.Entity.TagId, targetTag.TagName, targetTag.TagSearchName).FirstOrDefault();

                    result.NoErrors = true;
                }
                catch (Exception ex)
                {
                    LogError(ex);
                    result.Message = ex.Message;
                }
            }
            else
            {
                if (tagResult.NoErrors)
                    result.Message = string.Format("Source tag not found Id: {0}", sourceTag.TagId);
                else
                    result.Message = tagResult.Message;
            }

            return result;
        }
    }
}
