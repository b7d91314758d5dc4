using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.Drawing.Imaging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Implementation of export file format for BMP bitmap images.
    /// </summary>
    public class BmpExportFileFormat : ImageExportFormat
    {
        /// <summary>
        /// Gets the unique "short" format type ID for this export format.
        /// </summary>
        public override FormatId Id { get { return FormatIds.BmpExportFileFormat; } }

        ///<summary>
        /// Gets an array of strings that represent the export formats supported by this exporter.
        /// </summary>
        /// <returns>All the extensions supported by this export format.</returns>
        public override string[] GetExportSupportedFileExtensions()
        {
            // A new array is returned on each call, so callers cannot change the list of
            // extensions held by this format.
            return new string[]
            {
                ".bmp"
            };
        }
        /// <summary>
        /// Gets the popular name for this format, such as "STL Binary".
        /// </summary>
        /// <returns>The popular name for the format, such as "STL Binary"</returns>
        public override string GetPopularName()
        {
            return "BMP Image";
        }
        /// <summary>
        /// Creates the preferences object that holds the options configured for this export file format.
        /// </summary>
        /// <returns>The created export preferences.</returns>
        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            // The general image export preferences are used, so BMP offers no options of its own
            // beyond them.
            return new ImageExportPreferences();
        }

        /// <summary>
        /// Returns the image format that this instance handles.
        /// </summary>
        /// <returns>The image format that this instance is going to handle.</returns>
        protected override ImageFormat GetImageFormat()
        {
            // The base image export uses this value to choose the encoder. Changing it alters the
            // file bytes while the ".bmp" extension stays the same.
            return ImageFormat.Bmp;
        }
    }
}
