// Stand-in for the maker's CALLAREL.Contracts library, which is not available here: only the
// members this project calls.
using System.Collections.Generic;

namespace CALLAREL.Contracts
{
    /// <summary>
    /// An application log that files each message under one or more categories.
    /// </summary>
    public interface IAppLog
    {
        void LogError(IEnumerable<string> categories, string message);
        void LogInformation(IEnumerable<string> categories, string message, params string[] insertions);
        void LogWarning(IEnumerable<string> categories, string message, params string[] insertions);
    }

    /// <summary>
    /// The category lists the project logs under.
    /// </summary>
    public static class LogCats
    {
        public static readonly IEnumerable<string> Sql = new[] { "Sql" };
        public static readonly IEnumerable<string> Website = new[] { "Website" };
        public static readonly IEnumerable<string> WebsiteAndAlert = new[] { "Website", "Alert" };
    }
}
