namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// TIFF preferences
    /// </summary>
    public class TiffImportPreferences : ImageImportPreferences
    {
    }

    /// <summary>
    /// TIFF export preferences
    /// </summary>
    public class TiffExportPreferences : ImageExportPreferences
    {
    }
}
