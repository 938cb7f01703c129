using System;

namespace CALLAREL.PhotoTag.Data.Cache
{
    /// <summary>
    /// Data cache interface meant for use at the repository data access layer.
    /// </summary>
    /// <typeparam name="T">The type of object to cache</typeparam>
    public interface IDataCache<T>
    {
        void Add(string key, T item, TimeSpan slidingTimespan);

        T Get(string key);

        void Flush(string key);
    }
}
