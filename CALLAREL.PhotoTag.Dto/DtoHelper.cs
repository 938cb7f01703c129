/*
 * Maps a sequence of entities to a new list of DTOs, passing the same includes to each DTO's
 * FromEntity.
 */
using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Dto
{
    public class DtoHelper
    {
        public static List<T2> BuildList<T1, T2>(IEnumerable<T1> entities, params string [] includes) where T2 : IDto<T1>, new()
        {
            List<T2> dtos = new List<T2>();

            // A null sequence yields an empty list, never null.
            if (entities != null)
            {
                foreach (T1 entity in entities)
                {
                    T2 dto = new T2();
                    dto.FromEntity(entity, includes);
                    dtos.Add(dto);
                }
            }

            return dtos;
        }
    }
}
