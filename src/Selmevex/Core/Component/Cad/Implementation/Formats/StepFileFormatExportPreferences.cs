namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Utility;

    /// <summary>
    /// STEP file format Export Preferences
    /// </summary>
    public class StepFileFormatExportPreferences : CadFileFormatExportPreferences
    {
    }
}
