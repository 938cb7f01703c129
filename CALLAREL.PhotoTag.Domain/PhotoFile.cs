namespace CALLAREL.PhotoTag.Domain
{
    /// <summary>
    /// PhotoFile
    /// </summary>
    public class PhotoFile
    {
        /// <summary>
        /// Gets or sets the photo file id.
        /// </summary>
        /// <value>
        /// The photo file id.
        /// </value>
        public int PhotoFileId { get; set; }
        /// <summary>
        /// Gets or sets the photo id.
        /// </summary>
        /// <value>
        /// The photo id.
        /// </value>
        public int PhotoId { get; set; }
        /// <summary>
        /// Gets or sets the directory id.
        /// </summary>
        /// <value>
        /// The directory id.
        /// </value>
        public int DirectoryId { get; set; }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets the directory.
        /// </summary>
        /// <value>
        /// The directory.
        /// </value>
        public virtual Directory Directory { get; set; }
        /// <summary>
        /// Gets or sets the photo.
        /// </summary>
        /// <value>
        /// The photo.
        /// </value>
        public virtual Photo Photo { get; set; }
    }
}
