using System;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;
using Nancy;
using Nancy.Authentication.Forms;
using Nancy.Security;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    /// <summary>
    /// Turns the id in the forms-authentication cookie back into a user: the configured admin or
    /// guest (while guests are allowed), else an enabled stored user with that WebUserId.
    /// </summary>
    public class UserMapper : IUserMapper
    {
        private readonly IWebSiteConfiguration _webConfiguration;
        private readonly IWebRepositoryManager _repositoryManager;

        public UserMapper(IWebSiteConfiguration webConfiguration, IWebRepositoryManager repositoryManager)
        {
            _webConfiguration = webConfiguration;
            _repositoryManager = repositoryManager;
        }

        public IUserIdentity GetUserFromIdentifier(Guid identifier, NancyContext context)
        {
            var section = _webConfiguration.Section;

            if (identifier == section.AdminId)
                return new WebAppUser(section.AdminId, section.AdminUserName, false, new[] { "Admin" });

            if (identifier == section.GuestId)
                return section.AllowGuestLogon ? new WebAppUser(section.GuestId, section.GuestUserName, false, new string[0]) : null;

            var user = _repositoryManager.GetRepository<AppUserRepository, AppUser>().Single(u => u.WebUserId == identifier);
            return user.HasValue && user.Entity.Enabled ? new WebAppUser(user.Entity) : null;
        }
    }
}
