/*
 * Exports view images as PNG files with the base class save path. It uses plain
 * ImageExportPreferences, so there is no quality setting.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.Drawing.Imaging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class PngExportFileFormat : ImageExportFormat
    {
        #region Accessors
        public override FormatId Id => FormatIds.PngExportFileFormat;
        #endregion

        #region Extension Functions
        public override string[] GetExportSupportedFileExtensions() => new string[] { ".png" };

        public override string GetPopularName() => "PNG Image";
        #endregion

        protected override ICoreApplicationSettings CreateExportPreferences() => new ImageExportPreferences();
        /// <summary>
        /// The base DoImageSave saves with this format and no encoder parameters.
        /// </summary>
        protected override ImageFormat GetImageFormat() => ImageFormat.Png;
    }
}
