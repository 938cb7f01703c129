/*
 * Extends the generic AppUser repository with a lookup by OAuth provider and user id, and a
 * keyword search.
 */
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface IAppUserRepository : IRepository<AppUser>
    {
        RepositoryResultSingle<AppUser> GetOAuthUser(string provider, string userId);

        RepositoryResultList<AppUser> SearchUsers(string keyword = null);
    }
}
