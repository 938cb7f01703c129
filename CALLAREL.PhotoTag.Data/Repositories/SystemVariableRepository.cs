/*
 * Stores and reads named system settings as string values keyed by the SystemVariableType enum
 * name. SetVariable updates or creates a row and reports whether anything changed, while
 * GetVariable converts the stored text back to the caller's type and falls back to a default when
 * no row exists. Both methods turn a failed repository result into an exception.
 */
using System;
using System.Linq;
using CALLAREL.PhotoTag.Domain;
using CALLAREL.PhotoTag.Data.Interfaces;
using System.Data.Entity;
using System.Linq.Expressions;

namespace CALLAREL.PhotoTag.Data.Repositories
{
    public class SystemVariableRepository : Repository<SystemVariable>, ISystemVariableRepository
    {
        public SystemVariableRepository() : base() { }
        public SystemVariableRepository(PhotoTagEntities dataContext, bool validateEntitesOnSave)
            : base(dataContext, validateEntitesOnSave) { }

        public bool SetVariable(SystemVariableType variableType, object value)
        {
            bool valueChanged = false;
            RepositoryResultSingle<SystemVariable> sv = this.Single(v => v.Name == variableType.ToString());
            if (sv.NoErrors)
            {
                RepositoryResult rsv = null;
                if (sv.HasValue)
                {
                    // The comparison uses the ToString form, so setting 5 when "5" is stored
                    // leaves the row untouched and returns false.
                    if (sv.Entity.Value != value.ToString())
                    {
                        sv.Entity.Value = value.ToString();
                        rsv = Update(sv.Entity, true);
                        valueChanged = true;
                    }
                }
                else
                {
                    SystemVariable systemVariable = new SystemVariable()
                    {
                        Name = variableType.ToString(),
                        Value = value.ToString()
                    };
                    rsv = Add(systemVariable, true);
                    valueChanged = true;
                }
                // rsv stays null when the stored text already matches, so no write happened and
                // there is nothing to check.
                if (rsv != null)
                {
                    if (!rsv.NoErrors)
                    {
                        throw new Exception(rsv.Message);
                    }
                }
            }
            else
            {
                throw new Exception(sv.Message);
            }
            return valueChanged;
        }

        public T GetVariable<T>(SystemVariableType variableType, T defaultValue)
        {
            T value = defaultValue;
            RepositoryResultSingle<SystemVariable> sv = this.Single(v => v.Name == variableType.ToString());
            if (sv.NoErrors)
            {
                if (sv.HasValue){
                    // Convert.ChangeType parses the stored string, for example "42" with T as int
                    // gives 42, and text that does not parse throws.
                    value = (T)Convert.ChangeType(sv.Entity.Value, typeof(T));
                }
            }
            else
            {
                throw new Exception(sv.Message);
            }
            return value;
        }
    }
}
