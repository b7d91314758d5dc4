/*
 * Imports .ipt and .iam files through the inherited ReadHoopsFile, with the license rule from
 * InteropFormat. InventorFileFormatImportPreferences adds a PMI scope choice to the inherited
 * non-Parasolid settings.
 */
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.ComponentModel;
using System.Configuration;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class InventorFileFormat : InteropFormat
    {
        #region OnReadDocument

        protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            // Both extensions use the same interop format value, and the preferences and progress
            // tracker passed in are not forwarded.
            return ReadHoopsFile(inFileName, EInteropFormats.UG_INVENTOR12_PART, cadDocument, importActionId);
        }
        #endregion

        #region Extension Functions
        public override string[] GetImportSupportedFileExtensions() => new string[] { ".ipt", ".iam" };

        public override string GetPopularName() => "Autodesk Inventor";
        #endregion
        #region Accessors
        public sealed override int ReadBit => 55480;
        public sealed override int WriteBit => 55480;

        public override FormatId Id => FormatIds.InventorFileFormat;
        #endregion

        protected override ICoreApplicationSettings CreateImportPreferences() => new InventorFileFormatImportPreferences();
    }


    public class InventorFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
    {
        #region Accessors

        /// <summary>
        /// The preference key "Selmevex.Core.CadAdapter.Import.PmiScope" is also used by
        /// StepFileFormatImportPreferences, while the indexer key here is "PmiImportScope".
        /// </summary>
        [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Import.PmiScope"), Category("Import Preferences"), DisplayName("Import Views"),
        Description("Specifies whether to import views from top level component or all components or none."),
        DefaultSettingValue("All"), UserScopedSetting]
        public EScope PmiImportScope
        {
            get { return (EScope)this["PmiImportScope"]; }
            set { this["PmiImportScope"] = value; }
        }
        #endregion
    }
}
