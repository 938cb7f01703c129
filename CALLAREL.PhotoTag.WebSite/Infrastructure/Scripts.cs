using System;
using System.IO;
using System.Linq;
using System.Text;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public static class Scripts
    {
        /// <summary>
        /// Script tags for the client's .js files in the site's Scripts folder, in name order;
        /// empty when there are none.
        /// </summary>
        public static string Build()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scripts");
            var tags = new StringBuilder();

            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder, "*.js").Select(Path.GetFileName).OrderBy(f => f))
                    tags.AppendFormat("<script src=\"/Scripts/{0}\"></script>", file).AppendLine();
            }

            return tags.ToString();
        }
    }
}
