namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// JPEG import preferences 
    /// </summary>
    public class JpegImportPreferences : ImageImportPreferences
    {
    }
}
