/*
 * Form data for a password change: current password, new password and an Id.
 */
namespace CALLAREL.PhotoTag.WebSite.Models
{
    public class PasswordChange
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public int Id { get; set; }
    }
}
