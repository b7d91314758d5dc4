namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Utility;
    using Selmevex.Core.Framework.Formats;
    using Selmevex.Core.Framework.Preferences;
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// This class allows the export of a JPEG image
    /// </summary>
    public class JpegFileFormat : ImageImportExportFormat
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
                return FormatIds.JpegImageFileFormat;
            }
        }

        /// <summary>
        /// Gets the export supported format extensions.
        /// </summary>
        /// <returns></returns>
        public override string[] GetExportSupportedFileExtensions()
        {
            // Both spellings of the extension are accepted so either name can be chosen on export.
            // The list matches the import list.
            return new[] { ".jpeg", ".jpg" };
        }

        /// <summary>
        /// Gets the import supported format extensions.
        /// </summary>
        /// <returns></returns>
        public override string[] GetImportSupportedFileExtensions()
        {
            // The import extensions match the export ones, so any JPEG written here can be read
            // back in.
            return new[] { ".jpeg", ".jpg" };
        }

        /// <summary>
        /// Gets the popular name.
        /// </summary>
        /// <returns></returns>
        public override string GetPopularName()
        {
            return "JPEG Image";
        }

        /// <summary>
        /// Gets the read bit.
        /// </summary>
        /// <value>The read bit.</value>
        public override sealed int ReadBit
        {
            // The value is the same for read and write and is shared with the PNG and TIFF
            // formats.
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
            // TIFF returns the same group value, which keeps JPEG and TIFF in one format group.
            return 24u;
        }
        #endregion

        #region ImageFileFormat implementation

        /// <summary>
        /// Creates the import preferences.
        /// </summary>
        /// <returns></returns>
        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            // Import preferences for JPEG add nothing beyond the base image import preferences.
            return new JpegImportPreferences();
        }

        /// <summary>
        /// Creates the export preferences.
        /// </summary>
        /// <returns></returns>
        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            return new JpegExportPreferences();
        }

        /// <summary>
        /// Performs the image save.
        /// </summary>
        /// <param name="image">Bitmap image object</param>
        /// <param name="fileName">File name</param>
        /// <param name="preferences">Image export preferences</param>
        protected override void DoImageSave(Bitmap image, string fileName, ImageExportPreferences preferences)
        {
            // EncoderParameters() allocates room for exactly one parameter, so only Param[0] may
            // be set here. Adding a second encoder setting needs a larger count passed to the
            // constructor.
            var encoderParameters = new System.Drawing.Imaging.EncoderParameters();
            // The cast assumes the export preferences are a JpegExportPreferences, which holds
            // because CreateExportPreferences returns that type. Any other preferences object
            // makes this cast throw InvalidCastException.
            encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, ((JpegExportPreferences)preferences).Quality);
            // Saving through the JPEG codec with these parameters is what applies the quality
            // setting. A plain save by ImageFormat would fall back to the encoder's default
            // quality.
            image.Save(fileName, GetCodecInfoForMimeType("image/jpeg"), encoderParameters);
        }

        /// <summary>
        /// Gets the image format.
        /// </summary>
        /// <returns>Image format object</returns>
        protected override System.Drawing.Imaging.ImageFormat GetImageFormat()
        {
            // This format object has to agree with the MIME type used for the codec lookup in
            // DoImageSave.
            return System.Drawing.Imaging.ImageFormat.Jpeg;
        }

        #endregion
    }
}
