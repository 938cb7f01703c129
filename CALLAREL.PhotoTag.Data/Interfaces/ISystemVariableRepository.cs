/*
 * Disposable SystemVariable repository that stores and reads values keyed by SystemVariableType.
 */
using System;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Interfaces
{
    public interface ISystemVariableRepository : IRepository<SystemVariable>, IDisposable
    {
        bool SetVariable(SystemVariableType variableType, object value);
        /// <summary>
        /// The caller supplies a defaultValue, and its type fixes the result type T.
        /// </summary>
        T GetVariable<T>(SystemVariableType variableType, T defaultValue);
    }
}
