/*
 * Looks up application users for sign-in and search on top of the generic repository base.
 * GetOAuthUser turns a provider name into an origin value and fetches the user with that id and
 * origin. SearchUsers turns a single keyword into one OR-combined filter over names, email, user
 * id, origin names and the admin and enabled flags. It then hands that filter to the base Find,
 * with paging sorted by first name.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using CALLAREL.PhotoTag.Data.Helpers;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.Data.Interfaces;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    public class AppUserRepository : Repository<AppUser>, IAppUserRepository
    {
        /// <summary>
        /// Repository Constructor
        /// </summary>
        public AppUserRepository() : base() { }

        /// <summary>
        /// Repository Constructor
        /// </summary>
        /// <param name="dataContext"></param>
        /// <param name="validateEntitesOnSave"></param>
        public AppUserRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave) : base(dataContext, validateEntitesOnSave) { }

        /// <summary>
        /// Entity is null when no user matches, and more than one match makes SingleOrDefault
        /// throw, which Single reports as NoErrors false.
        /// </summary>
        public RepositoryResultSingle<AppUser> GetOAuthUser(string provider, string userId)
        {
            AuthOrgin orgin = AppUser.GetAuthOrgin(provider);
            // Orgin is stored as an int, so the enum is cast before comparing.
            return Single(u => u.UserId.Equals(userId) && u.Orgin.Equals((int)orgin));
        }
        
        public RepositoryResultList<AppUser> SearchUsers(string keyword = null)
        {
            RepositoryResultList<AppUser> res = new RepositoryResultList<AppUser>();
            try
            {
                // The check is case-insensitive, so "[none]" also means no keyword, and the
                // keyword == "" arm then lets every user through.
                if (string.IsNullOrEmpty(keyword) || keyword.ToUpper() == "[NONE]")
                    keyword = "";
                string keywordUpper = keyword.ToUpper();

                Expression<Func<AppUser, bool>> filter = PredicateBuilder.False<AppUser>();
                // build filter expressions
                filter = filter.Or(u => keyword == "");
                // Matching is case-insensitive because both sides are upper-cased. A missing name
                // or email reads as empty, since the compiled filter runs in memory.
                filter = filter.Or(u => (u.FirstName ?? "").ToUpper().Contains(keywordUpper));
                filter = filter.Or(u => (u.LastName ?? "").ToUpper().Contains(keywordUpper));
                filter = filter.Or(u => (u.Email ?? "").ToUpper().Contains(keywordUpper));
                filter = filter.Or(u => u.UserId.ToUpper().Contains(keywordUpper));
                string[] names = Enum.GetNames(typeof(PhotoTag.Domain.AuthOrgin));
                for (int i = 0; i < names.Length; i++)
                {                    
                    string name = names[i];
                    // An empty keyword is found at index 0 of every name, so every origin is added
                    // in that case.
                    if (name.IndexOf(keyword, StringComparison.CurrentCultureIgnoreCase) >= 0)
                    {                        
                        // name is declared inside the loop body, so each lambda captures its own
                        // enum name rather than the last one.
                        filter = filter.Or(u => u.Orgin.Equals((int)Enum.Parse(typeof(AuthOrgin), name)));
                    }                                        
                }
                // For example, "!Admin" gives state false and matches non-admin users, while
                // "admin" gives true. The "!" stays in the keyword, so the text arms search for
                // "!ADMIN".
                bool state = !keyword.StartsWith("!");
                if (keyword.IndexOf("Admin", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    filter = filter.Or(u => u.Admin == state);
                }
                if (keyword.IndexOf("Enabled", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    filter = filter.Or(u => u.Enabled == state);
                }
                                
                // Without StartRecord and TakeCount set in the criteria, the page settings keep
                // their default values. A failed Find keeps its error flag and message.
                res = Find(filter, new PagingCriteria() { SortBy = "FirstName", SortDirection = "Asc" });
            }
            catch (Exception ex)
            {
                res.NoErrors = false;
                // Unlike the base methods, which keep only ex.Message, this stores the innermost
                // exception's full text, including its stack trace.
                res.Message = ex.GetBaseException().ToString();
            }
            return res;
        }        
    }
}
