namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Utility;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Preferences;

    /// <summary>
    /// Represents PNG file format
    /// </summary>
    public class PngFileFormat : ImageImportExportFormat
    {
        #region Overrides
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public override FormatId Id
        {
            get
            {
                // Only export extensions are overridden here, so PNG is offered for export and not
                // for import.
                return FormatIds.PngImageFileFormat;
            }
        }

        /// <summary>
        /// Gets the export supported format extensions.
        /// </summary>
        /// <returns>File extensions</returns>
        public override string[] GetExportSupportedFileExtensions()
        {
            // Only one extension is listed, so just .png files are matched for export.
            return new[] { ".png" };
        }

        /// <summary>
        /// Gets the popular name.
        /// </summary>
        /// <returns>format name</returns>
        public override string GetPopularName()
        {
            return "PNG Image";
        }

        /// <summary>
        /// Gets the read bit.
        /// </summary>
        /// <value>The read bit.</value>
        public override sealed int ReadBit
        {
            // The value is identical to the JPEG and TIFF formats, and read and write use the same
            // value.
            get { return 512; }
        }

        /// <summary>
        /// Gets the write bit.
        /// </summary>
        /// <value>The write bit.</value>
        public override sealed int WriteBit
        {
            get { return 512; }
        }
        #endregion

        #region ImageFileFormat implementation

        /// <summary>
        /// Creates the export preferences.
        /// </summary>
        /// <returns>Export preferences</returns>
        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            // No import preferences are created, which fits PNG being an export-only format.
            return new PngExportPreferences();
        }

        /// <summary>
        /// Gets the image format.
        /// </summary>
        /// <returns>Image format object</returns>
        protected override System.Drawing.Imaging.ImageFormat GetImageFormat()
        {
            // There is no DoImageSave override here, so PNG saving goes through the base class
            // with this format.
            return System.Drawing.Imaging.ImageFormat.Png;
        }

        #endregion
    }
}
