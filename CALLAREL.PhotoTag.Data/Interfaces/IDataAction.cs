/*
 * UnitOfWork.Save calls Save on each queued action, in the order added.
 */
namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface IDataAction
    {
        void Save();
    }
}
