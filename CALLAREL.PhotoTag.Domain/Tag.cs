using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Domain
{
    /// <summary>
    /// Tag Entity
    /// </summary>
    public class Tag
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Tag"/> class.
        /// </summary>
        public Tag()
        {
            // An empty set lets a new tag be attached to photos at once; it also forms the
            // many-to-many side of Photo.Tags.
            this.Photos = new HashSet<Photo>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the tag id.
        /// </summary>
        /// <value>
        /// The tag id.
        /// </value>
        public int TagId { get; set; }

        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        /// <value>
        /// The name of the tag.
        /// </value>
        public string TagName { get; set; }

        /// <summary>
        /// Gets or sets the name of the tag search.
        /// </summary>
        /// <value>
        /// The name of the tag search.
        /// </value>
        public string TagSearchName { get; set; }

        /// <summary>
        /// Gets or sets the photos.
        /// </summary>
        /// <value>
        /// The photos.
        /// </value>
        public virtual ICollection<Photo> Photos { get; set; }

        #endregion

    }
}
