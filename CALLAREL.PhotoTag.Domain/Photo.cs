using System;
using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Domain
{
    /// <summary>
    /// Photo Entity
    /// </summary>
    public class Photo
    {

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Photo"/> class.
        /// </summary>
        public Photo()
        {
            // All three collections start empty so a new photo can be linked to files, tags and
            // permissions without null checks.
            this.AccessControls = new HashSet<AccessControl>();
            this.PhotoFiles = new HashSet<PhotoFile>();
            this.Tags = new HashSet<Tag>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the photo id.
        /// </summary>
        /// <value>
        /// The photo id.
        /// </value>
        public int PhotoId { get; set; }

        /// <summary>
        /// Gets or sets the length of the photo file.
        /// </summary>
        /// <value>
        /// The length of the photo file.
        /// </value>
        public long PhotoFileSize { get; set; }

        /// <summary>
        /// Gets or sets the date taken.
        /// </summary>
        /// <value>
        /// The date taken.
        /// </value>
        public DateTime? DateTaken { get; set; }

        /// <summary>
        /// Gets or sets the width of the image.
        /// </summary>
        /// <value>
        /// The width of the image.
        /// </value>
        public int ImageWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the image.
        /// </summary>
        /// <value>
        /// The height of the image.
        /// </value>
        public int ImageHeight { get; set; }

        /// <summary>
        /// Gets or sets the horizontal resolution.
        /// </summary>
        /// <value>
        /// The horizontal resolution.
        /// </value>
        public decimal HorizontalResolution { get; set; }
        /// <summary>
        /// Gets or sets the vertical resolution.
        /// </summary>
        /// <value>
        /// The vertical resolution.
        /// </value>
        public decimal VerticalResolution { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>
        /// The checksum.
        /// </value>
        public long Checksum { get; set; }

        /// <summary>
        /// Gets or sets the web file.
        /// </summary>
        /// <value>
        /// The web file.
        /// </value>
        public string WebFile { get; set; }

        /// <summary>
        /// Gets or sets the web file directory.
        /// </summary>
        /// <value>
        /// The web file directory.
        /// </value>
        public int WebFileDirectory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [web files ready].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [web files ready]; otherwise, <c>false</c>.
        /// </value>
        public bool WebFilesReady { get; set; }

        /// <summary>
        /// Gets or sets the created date time.
        /// </summary>
        /// <value>
        /// The created date.
        /// </value>
        public DateTime Created { get; set; }

        /// <summary>
        /// Gets or sets the access controls.
        /// </summary>
        /// <value>
        /// The access controls.
        /// </value>
        public virtual ICollection<AccessControl> AccessControls { get; set; }
        /// <summary>
        /// Gets or sets the photo files.
        /// </summary>
        /// <value>
        /// The photo files.
        /// </value>
        public virtual ICollection<PhotoFile> PhotoFiles { get; set; }
        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>
        /// The tags.
        /// </value>
        public virtual ICollection<Tag> Tags { get; set; }

        #endregion

    }

    /// <summary>
    /// Photo image type
    /// </summary>
    public enum PhotoImageType
    {
        /// <summary>
        /// Values run from smallest to the original file; the order matters to any code that
        /// compares them numerically.
        /// </summary>
        Thumb = 0,
        Small = 1,
        Full = 2,
        Original = 3
    }

}
