using System.Linq;

namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// Information about a tag and whether it is checked
    /// i.e. applied to one or more selected photos.
    /// </summary>
    public class TagState
    {
        /// <summary>
        /// Defaults give an unchecked tag with id zero and an empty, non-null name.
        /// </summary>
        public TagState()
        {
            Id = 0;
            Name = "";
            Checked = false;
        }

        public TagState(int tagId, string name, bool isChecked) : this()
        {
            Id = tagId;
            Name = name;
            Checked = isChecked;
        }

        /// <summary>
        /// The tag identifier associated with the Api.Tag.Id property.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// The tag name associated with the Api.Tag.Name property.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Identifies whether the tag has been applied to the photo represented by the entity this
        /// was called from.
        /// </summary>
        public bool Checked { get; set; }
    }

    /// <summary>
    /// Information about a tag that may be applied to only some of
    /// the selected photos. Used when editing photo tags.
    /// </summary>
    public class AmbiguousTagState : TagState
    {
        /// <summary>
        /// A parameterless instance assumes the tag covers every selected photo until told
        /// otherwise.
        /// </summary>
        public AmbiguousTagState() : base()
        {
            AppliesToAll = true;
        }

        /// <summary>
        /// isChecked and appliesToAll are independent, so a tag can be checked for some photos
        /// without applying to all of them.
        /// </summary>
        public AmbiguousTagState(int tagId, string name, bool isChecked, bool appliesToAll)
            : base(tagId, name, isChecked)
        {
            AppliesToAll = appliesToAll;
        }

        /// <summary>
        /// Identifies whether the tag has been applied to all of the photos being edited.
        /// </summary>
        public bool AppliesToAll { get; set; }
    }
}
