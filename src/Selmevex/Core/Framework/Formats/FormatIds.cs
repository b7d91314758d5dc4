/*
 * One shared FormatId per handler, each named after its own field through nameof, so Name and
 * ToString give the field name, e.g. "CsvFileFormat". FormatId overrides neither Equals nor
 * GetHashCode, so ids compare by reference: code must use these instances, because a new FormatId
 * with the same name is a different id. Renaming a field also renames its Name, which changes
 * anything that stores or matches that text.
 */
namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// The ids of the file-format handlers.
    /// </summary>
    public static class FormatIds
    {
        /// <summary>
        /// The two import ids are separate instances, so a generic-file handler and an image
        /// handler are told apart by which of these instances they hold.
        /// </summary>
        public static readonly FormatId GenericFileImportFileFormat = new FormatId(nameof(GenericFileImportFileFormat));
        public static readonly FormatId ImageImportFileFormat = new FormatId(nameof(ImageImportFileFormat));
        public static readonly FormatId CsvFileFormat = new FormatId(nameof(CsvFileFormat));
        public static readonly FormatId ExcelFormat = new FormatId(nameof(ExcelFormat));
        public static readonly FormatId HtmlFormat = new FormatId(nameof(HtmlFormat));
        public static readonly FormatId MBEWebFormat = new FormatId(nameof(MBEWebFormat));
        public static readonly FormatId StepFileFormat = new FormatId(nameof(StepFileFormat));
        public static readonly FormatId IgesFileFormat = new FormatId(nameof(IgesFileFormat));
        public static readonly FormatId VdaFileFormat = new FormatId(nameof(VdaFileFormat));
        public static readonly FormatId CatiaV4FileFormat = new FormatId(nameof(CatiaV4FileFormat));
        public static readonly FormatId CatiaV5FileFormat = new FormatId(nameof(CatiaV5FileFormat));
        public static readonly FormatId UnigraphicsFileFormat = new FormatId(nameof(UnigraphicsFileFormat));
        public static readonly FormatId ProEngineerFileFormat = new FormatId(nameof(ProEngineerFileFormat));
        public static readonly FormatId SolidWorksFileFormat = new FormatId(nameof(SolidWorksFileFormat));
        public static readonly FormatId InventorFileFormat = new FormatId(nameof(InventorFileFormat));
        /// <summary>
        /// InventorAdvancedFileFormat is its own id with its own name, not a variant of
        /// InventorFileFormat, so it needs its own handling wherever ids are compared.
        /// </summary>
        public static readonly FormatId InventorAdvancedFileFormat = new FormatId(nameof(InventorAdvancedFileFormat));
        /// <summary>
        /// Export ids and image ids form separate sets: BmpExportFileFormat and BmpImageFileFormat
        /// are distinct instances with distinct names.
        /// </summary>
        public static readonly FormatId BmpExportFileFormat = new FormatId(nameof(BmpExportFileFormat));
        public static readonly FormatId GifExportFileFormat = new FormatId(nameof(GifExportFileFormat));
        public static readonly FormatId JpegExportFileFormat = new FormatId(nameof(JpegExportFileFormat));
        public static readonly FormatId PngExportFileFormat = new FormatId(nameof(PngExportFileFormat));
        public static readonly FormatId TiffExportFileFormat = new FormatId(nameof(TiffExportFileFormat));
        public static readonly FormatId BmpImageFileFormat = new FormatId(nameof(BmpImageFileFormat));
        public static readonly FormatId JpegImageFileFormat = new FormatId(nameof(JpegImageFileFormat));
        public static readonly FormatId PngImageFileFormat = new FormatId(nameof(PngImageFileFormat));
        public static readonly FormatId TiffImageFileFormat = new FormatId(nameof(TiffImageFileFormat));
        public static readonly FormatId WmvFileFormat = new FormatId(nameof(WmvFileFormat));
    }
}
