/*
 * Gives Directory entities the generic Repository base's data access, adding no behavior of its
 * own.
 */
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.Data.Interfaces;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    public class DirectoryRepository : Repository<Domain.Directory>, IDirectoryRepository
    {
        public DirectoryRepository() : base() { }
        /// <summary>
        /// Passes a shared data context and the validate-on-save flag straight to the base.
        /// </summary>
        public DirectoryRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave)
            : base(dataContext, validateEntitesOnSave) { }

        #region "Methods specific to Directory"

        public void CustomMethod()
        {
        }

        #endregion
    }
}
