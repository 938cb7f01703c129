/*
 * Holds a list of source tag Ids together with one new tag name.
 */
using System.Collections.Generic;

namespace CALLAREL.PhotoTag.WebSite.Models
{
    public class TagMergeInfo
    {
        public string NewTagName { get; set; }

        public List<int> SourceTagIds { get; set; }
    }
}
