using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.Drawing.Imaging;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// <see cref="IFileFormat"/> to export TIFF graphic files.
  /// </summary>
  public class TiffExportFileFormat : ImageExportFormat
  {
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    /// <value>The identifier.</value>
    public override FormatId Id
    {
      get { return FormatIds.TiffExportFileFormat; }
    }

    /// <summary>
    /// Gets the export supported file extensions.
    /// </summary>
    /// <returns></returns>
    public override string[] GetExportSupportedFileExtensions()
    {
      // Both spellings are accepted. A new array is built on each call, so a caller that changes
      // it does not affect later calls.
      return new[] { ".tiff", ".tif" };
    }

    /// <summary>
    /// Gets the popular name.
    /// </summary>
    /// <returns></returns>
    public override string GetPopularName()
    {
      return "TIFF Image";
    }

    /// <summary>
    /// Creates the export preferences.
    /// </summary>
    /// <returns></returns>
    protected override ICoreApplicationSettings CreateExportPreferences()
    {
      // Returns a fresh preferences object on each call. No instance is shared between exports.
      return new ImageExportPreferences();
    }

    /// <summary>
    /// Gets the image format.
    /// </summary>
    /// <returns></returns>
    protected override ImageFormat GetImageFormat()
    {
      // This is the System.Drawing TIFF format. It is the only TIFF-specific piece; the rest of
      // the export comes from ImageExportFormat.
      return ImageFormat.Tiff;
    }
  }
}
