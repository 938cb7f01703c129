namespace CALLAREL.PhotoTag.WebSite.Models
{
    /// <summary>
    /// A result sent to the client: NoErrors stays false until the caller reports success.
    /// </summary>
    public class ResponseWrapper
    {
        public ResponseWrapper()
        {
            Message = "";
        }

        public bool NoErrors { get; set; }

        public string Message { get; set; }

        public object Data { get; set; }
    }
}
