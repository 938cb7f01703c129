/*
 * Describes an application user with login details, names, flags and their access-control rows,
 * plus the AuthOrgin enum and a helper that turns a provider name into it. The constructor starts
 * AccessControls as an empty set, so a new user never has it null.
 */
using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Domain
{
    public class AppUser
    {
        public AppUser()
        {
            AccessControls = new HashSet<AccessControl>();
        }

        public int AppUserId { get; set; }
        public System.Guid WebUserId { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool Enabled { get; set; }
        public int Orgin { get; set; }

        public bool Admin { get; set; }
        public bool ChangePassword { get; set; }

        public virtual ICollection<AccessControl> AccessControls { get; set; }

        public static AuthOrgin GetAuthOrgin(string orginName)
        {
            AuthOrgin orgin;
            // Parsing ignores case, so "google" or "GOOGLE" gives AuthOrgin.Google; Enum.TryParse
            // also accepts numeric text such as "2".
            if (!System.Enum.TryParse(orginName, true, out orgin))
            {
                // An unknown, null or empty name throws instead of falling back to Native.
                throw new System.ArgumentException(
                  "Invalid provider name: '" + orginName + "',",
                  nameof(orginName)
                );
            }
            return orgin;
        }
    }

    /// <summary>
    /// Each member has an explicit value, so reordering them keeps the numbers.
    /// </summary>
    public enum AuthOrgin
    {
        Native = 0,
        FaceBook = 1,
        Google = 2,
        Twitter = 3,
        WindowsLive = 4
    }
}
