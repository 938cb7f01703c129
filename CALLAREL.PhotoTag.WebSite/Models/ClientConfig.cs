using System.Collections.Generic;

namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// The site settings sent to the client by /api/config.
    /// </summary>
    public class ClientConfig
    {
        public ClientConfig()
        {
            SlideSpeeds = new List<SlideSpeed>();
            Paging = new ClientPaging();
            AuthProviders = new List<string>();
        }

        public string ApplicationName { get; set; }
        public string Title { get; set; }
        public int DeboucePause { get; set; }
        public int ResizePause { get; set; }
        public int ThumbnailHeight { get; set; }
        public bool IsMobile { get; set; }
        public List<SlideSpeed> SlideSpeeds { get; set; }
        public ClientPaging Paging { get; set; }
        public List<string> AuthProviders { get; set; }
    }

    /// <summary>
    /// Page sizes for the kind of browser that asked, desktop or mobile.
    /// </summary>
    public class ClientPaging
    {
        public int InitialLoad { get; set; }
        public int LazyLoad { get; set; }
        public int MaxLoad { get; set; }
    }
}
