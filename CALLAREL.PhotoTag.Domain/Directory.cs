using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Domain
{
    /// <summary>
    /// Directory
    /// </summary>
    public class Directory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Directory"/> class.
        /// </summary>
        public Directory()
        {
            // An empty set lets a freshly scanned directory collect files before it is saved.
            this.PhotoFiles = new HashSet<PhotoFile>();
        }

        /// <summary>
        /// Gets or sets the directory identifier.
        /// </summary>
        /// <value>
        /// The directory identifier.
        /// </value>
        public int DirectoryId { get; set; }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>
        /// The path.
        /// </value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        /// <value>
        /// The checksum.
        /// </value>
        public long Checksum { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public int State { get; set; }

        /// <summary>
        /// Gets or sets the photo files.
        /// </summary>
        /// <value>
        /// The photo files.
        /// </value>
        public virtual ICollection<PhotoFile> PhotoFiles { get; set; }
    }

    /// <summary>
    /// Directory Processing state
    /// </summary>
    public enum DirectoryProcessState
    {
        /// <summary>
        /// The none
        /// </summary>
        None = 0,

        /// <summary>
        /// The ready
        /// </summary>
        Ready = 1,

        /// <summary>
        /// The processed
        /// </summary>
        Processed = 2
    }
}
