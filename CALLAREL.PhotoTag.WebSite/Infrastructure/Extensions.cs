using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Nancy;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public static class Extensions
    {
        private static readonly Regex MobileAgent = new Regex("Mobi|Android|iPhone|iPad|iPod|BlackBerry|Windows Phone|Opera Mini", RegexOptions.IgnoreCase);

        /// <summary>
        /// The client's address: the first X-Forwarded-For entry when a proxy sent one, else the
        /// connection's own address.
        /// </summary>
        public static string ClientIPAddress(this Request request)
        {
            string forwarded = request.Headers["X-Forwarded-For"].FirstOrDefault();
            return string.IsNullOrWhiteSpace(forwarded) ? request.UserHostAddress : forwarded.Split(',')[0].Trim();
        }

        public static bool IsMobileRequest(this NancyModule module)
        {
            return MobileAgent.IsMatch(module.Request.Headers.UserAgent ?? "");
        }

        /// <summary>
        /// A response that streams the file when it is sent, typed by its extension.
        /// </summary>
        public static Response FromFileStream(this IResponseFormatter formatter, string path)
        {
            return new Response
            {
                StatusCode = HttpStatusCode.OK,
                ContentType = MimeMapping.GetMimeMapping(path),
                Contents = stream =>
                {
                    using (var file = File.OpenRead(path))
                        file.CopyTo(stream);
                }
            };
        }
    }
}
