using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The base of the CAD import settings.
    /// </summary>
    public class CadFileFormatImportPreferences : CoreApplicationSettings
    {
    }

    /// <summary>
    /// The base of the settings of imports that do not go through Parasolid.
    /// </summary>
    public class CadFileFormatImportPreferencesWithNonParasolidOptions : CadFileFormatImportPreferences
    {
    }

    /// <summary>
    /// The base of the settings of imports through the translation library, with its
    /// tessellation settings.
    /// </summary>
    public class CadFileFormatNonParasolidPreferencesWithHoopsTessellation : HoopsTessellationPreferences
    {
    }

    /// <summary>
    /// The base of the CAD export settings.
    /// </summary>
    public class CadFileFormatExportPreferences : CoreApplicationSettings
    {
    }
}
