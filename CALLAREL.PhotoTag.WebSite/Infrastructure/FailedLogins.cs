using System;
using System.Collections.Generic;
using System.Linq;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    /// <summary>
    /// Counts failed logins per client address and user name; five failures within fifteen
    /// minutes lock that pair out until the oldest of them is fifteen minutes old.
    /// </summary>
    public static class FailedLogins
    {
        public const int MaxFailures = 5;
        public static readonly TimeSpan Window = TimeSpan.FromMinutes(15);

        private static readonly Dictionary<string, List<DateTime>> _failures = new Dictionary<string, List<DateTime>>();

        public static bool TooManyFailedLogins(string ipAddress, string userName)
        {
            lock (_failures)
            {
                return Recent(Key(ipAddress, userName)).Count >= MaxFailures;
            }
        }

        /// <summary>
        /// Records a failure; true when it is the one that locks the pair out.
        /// </summary>
        public static bool ReportFailedLogin(string ipAddress, string userName)
        {
            lock (_failures)
            {
                var recent = Recent(Key(ipAddress, userName));
                recent.Add(DateTime.UtcNow);
                return recent.Count == MaxFailures;
            }
        }

        private static string Key(string ipAddress, string userName)
        {
            return ipAddress + "|" + (userName ?? "").ToUpperInvariant();
        }

        private static List<DateTime> Recent(string key)
        {
            List<DateTime> times;
            if (!_failures.TryGetValue(key, out times))
                _failures[key] = times = new List<DateTime>();

            times.RemoveAll(t => DateTime.UtcNow - t > Window);
            return times;
        }
    }
}
