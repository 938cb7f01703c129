/*
 * Pairs the Id of an existing source tag with the name for a new tag.
 */
namespace CALLAREL.PhotoTag.WebSite.Models
{
    public class TagCopyInfo
    {
        public int SourceTagId { get; set; }

        public string NewTagName { get; set; }
    }
}
