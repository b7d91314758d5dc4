namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The column delimiters of CSV files; each value is the delimiter character.
    /// </summary>
    public enum CsvDelimiter
    {
        Comma = ',',
        Semicolon = ';',
        Tab = '\t',
        Pipe = '|',
        Space = ' ',
    }
}
