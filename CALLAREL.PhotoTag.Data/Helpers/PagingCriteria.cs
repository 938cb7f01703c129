namespace CALLAREL.PhotoTag.Data.Helpers
{
    /// <summary>
    /// One page of a sorted query: StartRecord is 1-based. By default the page starts at the first
    /// record and takes every record.
    /// </summary>
    public class PagingCriteria
    {
        public PagingCriteria()
        {
            StartRecord = 1;
            TakeCount = int.MaxValue;
        }

        public int StartRecord { get; set; }
        public int TakeCount { get; set; }
        public string SortBy { get; set; }
        public string SortDirection { get; set; }
    }
}
