namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Utility;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Preferences;
    using global::System.Drawing.Imaging;

    /// <summary>
    /// TIFF File Format
    /// </summary>
    public class TiffFileFormat : ImageImportExportFormat
    {
        #region Overrides
        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        /// <returns>Format id</returns>
        public override FormatId Id
        {
            get
            {
                // This id identifies TIFF among the registered formats and must differ from the
                // JPEG and PNG ids.
                return FormatIds.TiffImageFileFormat;
            }
        }

        /// <summary>
        /// Gets the export supported format extensions.
        /// </summary>
        /// <returns>File extension array</returns>
        public override string[] GetExportSupportedFileExtensions()
        {
            // Both .tiff and .tif are accepted, and the same pair is used for import so exported
            // files can be re-imported.
            return new[] { ".tiff", ".tif" };
        }

        /// <summary>
        /// Gets the import supported format extensions.
        /// </summary>
        /// <returns>File extension array</returns>
        public override string[] GetImportSupportedFileExtensions()
        {
            // This list mirrors the export extensions.
            return new[] { ".tiff", ".tif" };
        }

        /// <summary>
        /// Gets the popular name.
        /// </summary>
        /// <returns>Format name</returns>
        public override string GetPopularName()
        {
            return "TIFF Image";
        }

        /// <summary>
        /// Gets the read bit.
        /// </summary>
        /// <value>The read bit.</value>
        public override sealed int ReadBit
        {
            // The value is the same as the other image formats, and read and write share it.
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

        #region Members
        /// <summary>
        /// Gets the group type of the format.
        /// </summary>
        /// <value>
        /// The group type of the format.
        /// </value>
        public override uint GetFormatGroupType()
        {
            // This group value equals the JPEG one, placing both import-capable image formats in
            // the same group.
            return 24u;
        }
        #endregion

        #region ImageFileFormat implementation

        /// <summary>
        /// Creates the import preferences.
        /// </summary>
        /// <returns>Import Preferences</returns>
        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            // TiffImportPreferences adds no settings beyond the base image import preferences.
            return new TiffImportPreferences();
        }

        /// <summary>
        /// Creates the export preferences.
        /// </summary>
        /// <returns>Export Preferences</returns>
        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            // There is no DoImageSave override, unlike JPEG, so no quality or encoder parameters
            // are applied on TIFF export.
            return new TiffExportPreferences();
        }

        /// <summary>
        /// Gets the image format.
        /// </summary>
        /// <returns>Image Format</returns>
        protected override System.Drawing.Imaging.ImageFormat GetImageFormat()
        {
            // The base save uses this format, so it must stay Tiff to match the listed extensions.
            return ImageFormat.Tiff;
        }

        #endregion
    }
}
