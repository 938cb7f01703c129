/*
 * Holds a single application-wide count of photos.
 */
namespace CALLAREL.PhotoTag.Domain
{
    public class AppStats
    {
        public int PhotoCount { get; set; }
    }
}
