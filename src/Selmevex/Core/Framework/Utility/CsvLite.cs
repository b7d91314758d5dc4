namespace Selmevex.Core.Framework.Utility
{
    public static class CsvLite
    {
        /// <summary>
        /// Quotes a cell that holds a comma, a quote, a line break or leading or trailing blanks;
        /// quotes inside are doubled.
        /// </summary>
        public static string Escape(string value)
        {
            bool quote = value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 || value.Trim() != value;
            return quote ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
