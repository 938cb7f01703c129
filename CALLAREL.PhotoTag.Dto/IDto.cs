/*
 * Contract for two-way mapping between a DTO and its entity type T.
 */
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Dto
{
    public interface IDto<T>
    {
        void FromEntity(T entity, params string[] includes);
        
        T ToEntity();
    }
}
