using System;
using System.Collections.Generic;

namespace CALLAREL.PhotoTag.Dto
{
    public class DtoHelper
    {
        public static List<T2> BuildList<T1, T2>(IEnumerable<T1> entities, params string [] includes) where T2 : IDto<T1>, new()
        {
            List<T2> dt2List = new List<T2>();

            if (entities != null)
            {
                foreach (T1 entity in entities)
                {
                    T2 dt2 = typeof(T2).IsValueType ? new T2() : Activator.CreateInstance<T2>();
                    dt2.FromEntity(entity, includes);
                    dt2List.Add(dt2);
                }
            }

            return dt2List;
        }
    }
}
