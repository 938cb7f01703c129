/*
 * Joins one AppUser to one Photo by their ids, holding an integer Permissions value and
 * navigations to both.
 */
namespace CALLAREL.PhotoTag.Domain
{
    public class AccessControl
    {
        public long AccessControlId { get; set; }
        public int PhotoId { get; set; }
        public int AppUserId { get; set; }
        public int Permissions { get; set; }

        public virtual AppUser AppUser { get; set; }
        public virtual Photo Photo { get; set; }
    }
}
