namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// PNG export preferences
    /// </summary>
    public class PngExportPreferences : ImageExportPreferences
    {
    }
}
