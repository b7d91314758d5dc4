using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    public static class CoreFileUtility
    {
        /// <summary>
        /// Makes a view name usable in a file name: characters that a file name cannot hold become
        /// '_'. A name already in usedNames gets the first free "_2", "_3", ... and the result is
        /// added to usedNames.
        /// </summary>
        /// <summary>
        /// The text with each character that a file name cannot hold replaced by '_'.
        /// </summary>
        public static string MakeValidFileName(this string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }

        public static string SanitizeViewName(Dictionary<string, bool> usedNames, string viewName)
        {
            string name = viewName.MakeValidFileName();
            string unique = name;
            for (int n = 2; usedNames.ContainsKey(unique); n++)
            {
                unique = name + "_" + n;
            }
            usedNames[unique] = true;
            return unique;
        }
    }
}
