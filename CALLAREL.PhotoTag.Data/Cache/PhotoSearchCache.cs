/*
 * Keeps photo search results in memory under string keys, each with its own sliding lifetime. Add
 * stores or replaces an entry and stamps its read time. Get measures the time since the last read,
 * drops the entry once that exceeds its span, and otherwise renews the stamp. All three methods
 * lock the one dictionary, so threads never see it mid-change.
 */
using System;
using System.Collections.Generic;
using CALLAREL.PhotoTag.Data.Repositories;
using CALLAREL.PhotoTag.Domain;

namespace CALLAREL.PhotoTag.Data.Cache
{
    /// <summary>
    /// Photo search results kept in memory by key; an entry expires once it has gone unread for
    /// its sliding time span.
    /// </summary>
    public class PhotoSearchCache : IDataCache<RepositoryResultList<Photo>>
    {
        private class Entry
        {
            public RepositoryResultList<Photo> Item;
            public TimeSpan Sliding;
            public DateTime LastRead;
        }

        private readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>();

        public void Add(string key, RepositoryResultList<Photo> item, TimeSpan slidingTimespan)
        {
            lock (_entries)
            {
                _entries[key] = new Entry { Item = item, Sliding = slidingTimespan, LastRead = DateTime.UtcNow };
            }
        }

        public RepositoryResultList<Photo> Get(string key)
        {
            lock (_entries)
            {
                Entry entry;
                if (!_entries.TryGetValue(key, out entry))
                    return null;

                // Expiry is checked only here, on a read. With a 10-minute span, a read 10 minutes
                // after the last one still hits, since the gap must exceed the span; at 11 minutes
                // the entry is removed and null returned.
                if (DateTime.UtcNow - entry.LastRead > entry.Sliding)
                {
                    _entries.Remove(key);
                    return null;
                }

                entry.LastRead = DateTime.UtcNow;
                return entry.Item;
            }
        }

        public void Flush(string key)
        {
            lock (_entries)
            {
                _entries.Remove(key);
            }
        }
    }
}
