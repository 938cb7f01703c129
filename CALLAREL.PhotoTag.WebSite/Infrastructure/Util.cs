using System;
using System.Collections.Generic;
using System.Linq;

namespace CALLAREL.PhotoTag.WebSite.Infrastructure
{
    public static class Util
    {
        /// <summary>
        /// The text without the words of the comma-separated noise list (ignoring case), words
        /// joined by single spaces.
        /// </summary>
        public static string RemoveNoiseWords(string noiseWordList, string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var noise = new HashSet<string>((noiseWordList ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.CurrentCultureIgnoreCase);
            return string.Join(" ", text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Where(w => !noise.Contains(w)));
        }

        /// <summary>
        /// The integers of a comma-separated list, such as "1,2,3"; other entries are skipped.
        /// </summary>
        public static List<int> ConvertValueList(string values)
        {
            var list = new List<int>();
            foreach (var value in (values ?? "").Split(','))
            {
                int id;
                if (int.TryParse(value.Trim(), out id))
                    list.Add(id);
            }
            return list;
        }
    }
}
