/*
 * Describes the BMP format to the image import/export base class. It supplies a fixed format id,
 * the ".bmp" export extension, a display name, an empty preferences type and the System.Drawing
 * BMP encoder.
 */
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using System.Drawing.Imaging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using FormatId = Selmevex.Core.Framework.Formats.FormatId;

    public class BmpFileFormat : ImageImportExportFormat
    {
        public override FormatId Id
        {
            get { return FormatIds.BmpImageFileFormat; }
        }

        /// <summary>
        /// Read and write return the same value. Both are sealed, so subclasses of this format
        /// cannot change either one.
        /// </summary>
        public sealed override int ReadBit { get { return 512; } }
        public sealed override int WriteBit { get { return 512; } }

        public override string[] GetExportSupportedFileExtensions()
        {            
            return new string[] { ".bmp" };
        }

        public override string GetPopularName()
        {
            return "BMP Image";
        }

        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            return new BmpExportPreferences();
        }

        protected override ImageFormat GetImageFormat()
        {
            return ImageFormat.Bmp;
        }
    }

    public class BmpExportPreferences : ImageExportPreferences
    {
    }
}
