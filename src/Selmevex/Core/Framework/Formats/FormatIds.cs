namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// The ids of the file-format handlers.
    /// </summary>
    public static class FormatIds
    {
        public static readonly FormatId GenericFileImportFileFormat = new FormatId(nameof(GenericFileImportFileFormat));
        public static readonly FormatId ImageImportFileFormat = new FormatId(nameof(ImageImportFileFormat));
        public static readonly FormatId CsvFileFormat = new FormatId(nameof(CsvFileFormat));
    }
}
