/*
 * Carries a repository outcome to callers as a success flag, a message and an untyped Data
 * payload. Each constructor first runs the parameterless one, which sets success, an empty message
 * and null Data. It then copies from a list, single or status-only repository result. A list
 * result becomes a List of DTOs and a single result becomes one DTO.
 */
using CALLAREL.PhotoTag.Data.Repositories;

namespace CALLAREL.PhotoTag.Dto
{
    public class DataResult<T1, T2> where T2 : IDto<T1>, new()
    {
        public DataResult()
        {
            NoErrors = true;
            Message = "";
            Data = null;
        }

        public DataResult(RepositoryResultList<T1> resultList, params string[] includes)
            : this()
        {
            FromRepositoryResultList(resultList, includes);
        }

        public DataResult(RepositoryResultSingle<T1> resultSingle, params string[] includes)
            : this()
        {
            FromRepositoryResultSingle(resultSingle, includes);
        }

        public DataResult(RepositoryResult result, params string[] includes)
            : this()
        {
            FromRepositoryResult(result, includes);
        }

        public void FromRepositoryResultList(RepositoryResultList<T1> resultList, params string[] includes)
        {
            // Data is built only on success; on failure it keeps what it held, which is null right
            // after construction.
            if (resultList.NoErrors)
            {
                Data = DtoHelper.BuildList<T1, T2>(resultList.PhotoTagEntities, includes);
            }

            NoErrors = resultList.NoErrors;
            Message = resultList.Message;
        }

        public void FromRepositoryResultSingle(RepositoryResultSingle<T1> resultSingle, params string[] includes)
        {
            // With no entity, Data is left unchanged and only the status and message are copied.
            if (resultSingle.HasValue)
            {
                T2 dto = new T2();

                dto.FromEntity(resultSingle.Entity, includes);

                Data = dto;
            }
            NoErrors = resultSingle.NoErrors;
            Message = resultSingle.Message;
        }

        /// <summary>
        /// The includes are not used here; only the status and message are copied.
        /// </summary>
        public void FromRepositoryResult(RepositoryResult result, params string[] includes)
        {
            NoErrors = result.NoErrors;
            Message = result.Message;
        }

        public string Message { get; set; }

        public bool NoErrors { get; set; }

        /// <summary>
        /// Holds a List&lt;T2&gt;, a single T2 or null, so readers must check its runtime type.
        /// </summary>
        public object Data { get; set; }
    }
}
