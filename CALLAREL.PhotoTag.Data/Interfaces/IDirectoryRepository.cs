/*
 * Adds one parameterless method to the generic repository contract for Directory.
 */
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface IDirectoryRepository : IRepository<Directory>
    {
        void CustomMethod();
    }
}
