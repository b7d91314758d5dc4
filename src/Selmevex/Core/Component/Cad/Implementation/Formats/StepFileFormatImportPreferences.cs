/*
 * Import settings for STEP files: a PMI import scope with a default of All, and an orientation
 * repair switch with a default of true, added to the inherited non-Parasolid settings. Both are
 * stored in the settings indexer under their property names.
 */
using System.ComponentModel;
using System.Configuration;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class StepFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
    {
        #region Accessors

        /// <summary>
        /// This preference key is shared with InventorFileFormatImportPreferences, so a value
        /// stored under it applies to both formats.
        /// </summary>
        [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.PmiScope")]
        [Category("Import Preferences"), DisplayName("Import GD&T"),
        Description("Specifies whether to import GD&T data from top level component or all components or none."),
        DefaultSettingValue("All"), UserScopedSetting]
        public EScope PmiImportScope
        {
            get { return (EScope)this["PmiImportScope"]; }
            set { this["PmiImportScope"] = value; }
        }

        [PreferenceKeyAttribute("PMIRepair")]
        [Category("Import Preferences"), DisplayName("Repair GD&T Orientations"),
        Description("Applies repair to the orientation and position of GD&T created by certain STEP exporters"),
        DefaultSettingValue("true"), UserScopedSetting]
        public bool PMIRepair
        {
            // The cast requires a bool in the store, and the string default "true" has to be
            // converted before it is read here.
            get { return (bool)this["PMIRepair"]; }
            set { this["PMIRepair"] = value; }
        }

        #endregion

    }
}
