/*
 * Exports view images as JPEG files. DoImageSave is overridden to encode each image with the
 * quality taken from JpegExportPreferences.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class JpegExportFileFormat : ImageExportFormat
    {
        #region Accessors
        public override FormatId Id => FormatIds.JpegExportFileFormat;
        #endregion

        #region Extension Functions
        public override string[] GetExportSupportedFileExtensions() => new string[] { ".jpeg", ".jpg" };

        public override string GetPopularName() => "JPEG Image";
        #endregion

        protected override ICoreApplicationSettings CreateExportPreferences() => new JpegExportPreferences();

        protected override void DoImageSave(Bitmap image, string fileName, ImageExportPreferences preferences)
        {
            EncoderParameters encodeParams = new EncoderParameters();
            // Quality is a long, the type this EncoderParameter constructor takes. The cast works
            // because CreateExportPreferences returns JpegExportPreferences.
            encodeParams.Param[0] = new EncoderParameter(Encoder.Quality, ((JpegExportPreferences)preferences).Quality);

            // Saving through the codec found by MIME type is what lets the quality parameter
            // apply.
            image.Save(fileName, GetCodecInfoForMimeType("image/jpeg"), encodeParams);
        }

        protected override ImageFormat GetImageFormat()
        {
            return ImageFormat.Jpeg;
        }
    }
}
