using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.Data.Interfaces;


namespace CALLAREL.PhotoTag.Data.Repositories
{
    /// <summary>
    /// Custom repositories are used when the repository all methods are standard and there is some 
    /// custom business logic for a specific entity that should remain encapsulted inside the repository.
    /// </summary>
    public class PhotoFileRepository : Repository<PhotoFile>, IPhotoFileRepository
    {

        public PhotoFileRepository() : base() { }
        /// <summary>
        /// Supplying a shared context lets photo files be saved together with entities from other
        /// repositories that use the same context.
        /// </summary>
        public PhotoFileRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave) : base(dataContext, validateEntitesOnSave) { }

        #region "Methods specific to PhotoFile"

        /// <summary>
        /// Holds entity-specific logic; all standard operations come from
        /// Repository&lt;PhotoFile&gt;.
        /// </summary>
        public void CustomMethod()
        {
        }

        #endregion
    }
}
