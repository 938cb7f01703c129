/*
 * Holds the identity that forms authentication works with: web user id, user name, the
 * ChangePassword flag and the claims.
 */
using System;
using System.Collections.Generic;
using CALLAREL.PhotoTag.Domain;
using Nancy.Security;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    /// <summary>
    /// The signed-in user, as forms authentication and the session hold it. Admins carry the
    /// "Admin" claim.
    /// </summary>
    [Serializable]
    public class WebAppUser : IUserIdentity
    {
        /// <summary>
        /// A stored user's UserId becomes the user name; the "Admin" claim is added only when Admin
        /// is set, and the claim list is empty otherwise.
        /// </summary>
        public WebAppUser(AppUser appUser)
            : this(appUser.WebUserId, appUser.UserId, appUser.ChangePassword, appUser.Admin ? new[] { "Admin" } : new string[0])
        {
        }

        public WebAppUser(Guid webUserId, string userName, bool changePassword, IEnumerable<string> claims)
        {
            WebUserId = webUserId;
            UserName = userName;
            ChangePassword = changePassword;
            Claims = claims;
        }

        public Guid WebUserId { get; set; }

        public string UserName { get; set; }

        public bool ChangePassword { get; set; }

        public IEnumerable<string> Claims { get; set; }
    }
}
