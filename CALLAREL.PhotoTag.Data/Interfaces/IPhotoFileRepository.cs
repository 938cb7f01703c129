/*
 * Extends the generic repository contract for PhotoFile with one parameterless method.
 */
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface IPhotoFileRepository : IRepository<PhotoFile>
    {
        void CustomMethod();
    }
}
