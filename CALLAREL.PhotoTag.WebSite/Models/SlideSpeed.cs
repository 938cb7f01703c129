namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// Used to display Lightbox slide show speed.
    /// </summary>
    public class SlideSpeed
    {
        /// <summary>
        /// Identifier used to track drop-down list item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Display text for drop-down list item.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Lightbox slide show speed in milliseconds.
        /// </summary>
        public int Time { get; set; }
    }
}
