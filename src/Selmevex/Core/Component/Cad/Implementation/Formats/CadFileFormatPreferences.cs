using System.ComponentModel;
using System.Configuration;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// The base of the CAD import settings.
    /// </summary>
    public class CadFileFormatImportPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// 0xRRGGBB.
        /// </summary>
        [PreferenceKey("ImportDefaultPartColor")]
        [Category("Import Preferences")]
        [DisplayName("Default part color")]
        [Description("The color of parts and faces that the file gives no color, as 0xRRGGBB.")]
        [DefaultSettingValue("13421772")]
        [UserScopedSetting]
        public uint ImportDefaultPartColor
        {
            get { return (uint)this["ImportDefaultPartColor"]; }
            set { this["ImportDefaultPartColor"] = value; }
        }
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
