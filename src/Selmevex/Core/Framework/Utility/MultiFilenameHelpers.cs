using System.Collections.Generic;
using System.Linq;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// One argument can carry several file names, separated by '|' (a character no file name
    /// holds), e.g. "a.png|b.png".
    /// </summary>
    public static class MultiFilenameHelpers
    {
        private const char Separator = '|';

        public static bool IsMultiFileEncodedString(string fileName)
        {
            return fileName != null && fileName.IndexOf(Separator) >= 0;
        }

        public static List<string> DecodeMultipleFilenames(string encodedFileNames)
        {
            return encodedFileNames.Split(Separator).Select(name => name.Trim()).Where(name => name.Length > 0).ToList();
        }
    }
}
