using System.Collections.Generic;
using System.Linq;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// The tags of several photos at once: a tag is checked when any of the photos has it, and
    /// applies to all when every one of them has it.
    /// </summary>
    public class BatchSelectTags
    {
        public BatchSelectTags(List<int> photoIds, RepositoryResultList<Tag> photoTags)
        {
            NoErrors = photoTags.NoErrors;
            Message = photoTags.Message;
            Tags = new List<AmbiguousTagState>();

            if (!NoErrors || photoTags.PhotoTagEntities == null)
                return;

            int photoCount = photoIds.Distinct().Count();
            foreach (var tag in photoTags.PhotoTagEntities.OrderBy(t => t.TagName))
            {
                int tagged = tag.Photos.Select(p => p.PhotoId).Distinct().Count(photoIds.Contains);
                Tags.Add(new AmbiguousTagState(tag.TagId, tag.TagName, tagged > 0, tagged == photoCount));
            }
        }

        public bool NoErrors { get; set; }

        public string Message { get; set; }

        public List<AmbiguousTagState> Tags { get; set; }
    }

    /// <summary>
    /// Tags to add (checked) and to remove (unchecked) on several photos.
    /// </summary>
    public class BatchUpdateTags
    {
        public BatchUpdateTags()
        {
            PhotoIds = new List<int>();
            Tags = new List<TagState>();
        }

        public List<int> PhotoIds { get; set; }

        public List<TagState> Tags { get; set; }

        public List<int> GetAddedTagIds()
        {
            return Tags.Where(t => t.Checked).Select(t => t.Id).ToList();
        }

        public List<int> GetRemovedTagIds()
        {
            return Tags.Where(t => !t.Checked).Select(t => t.Id).ToList();
        }
    }
}
