namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Preferences for exporting Gif.
    /// </summary>
    public class GifExportPreferences : ImageExportPreferences
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:GifExportPreferences"/> class.
        /// </summary>
        public GifExportPreferences()
        {
        }
    }
}
