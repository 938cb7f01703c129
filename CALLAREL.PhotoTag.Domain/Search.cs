/*
 * Declares plain data shapes with no behaviour: name, search-name, id and count rows in
 * MergeResult and TagStat, a diagram record, a name-value SystemVariable, and the SearchType
 * modes.
 */
namespace CALLAREL.PhotoTag.Domain
{
    public class MergeResult
    {
        public string Name { get; set; }
        public string SearchName { get; set; }
        public int Id { get; set; }
        public int Count { get; set; }
    }
    public class sysdiagram
    {
        public string name { get; set; }
        public int principal_id { get; set; }
        public int diagram_id { get; set; }
        /// <summary>
        /// version is nullable, unlike the other integer fields here.
        /// </summary>
        public int? version { get; set; }
        public byte[] definition { get; set; }
    }

    public class SystemVariable
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class TagStat
    {
        public string Name { get; set; }
        public string SearchName { get; set; }
        public int Id { get; set; }
        public int Count { get; set; }
    }

    /// <summary>
    /// Any is 0, so it is what an unset SearchType holds.
    /// </summary>
    public enum SearchType
    {
        Any = 0,
        All = 1,
        Exact = 2,
        Date = 3
    }
}
