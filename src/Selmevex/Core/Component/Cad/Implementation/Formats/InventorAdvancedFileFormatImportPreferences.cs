/*
 * Import preferences for Inventor files, built on the general CAD import preferences. They cover
 * model state, tessellation chord height, reuse of existing tessellation and the scope of
 * supplemental geometry. Each property reads and writes the settings indexer under a short name,
 * while its PreferenceKey gives a longer dotted key. Defaults are an empty model state, a 0.01 cm
 * chord height, reuse enabled and the top-level scope.
 */
using System;
using System.Configuration;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System.ComponentModel;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class InventorAdvancedFileFormatImportPreferences : CadFileFormatImportPreferences
    {
        #region public properties

        /// <summary>
        /// The default is an empty string, not a named state.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.Inventor.ModelState")]
        [Category("Import Preferences")]
        [DisplayName("Model State")]
        [Description("Specifies the model state the file will be imported in. Defaults to Master when unspecified.")]
        [DefaultSettingValue("")]
        [UserScopedSetting()]
        public string ModelState
        {
            // The cast expects the stored value to be a string.
            get { return (String)this["ModelState"]; }
            set { this["ModelState"] = value; }
        }

        /// <summary>
        /// The value is in centimetres. A smaller chord height makes the facets follow curved
        /// surfaces more closely, at the cost of more of them.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.Inventor.FacetTolerance")]
        [Category("Import Preferences")]
        [DisplayName("Tessellation Chord Height")]
        [Description("Specifies the maximum chord height in cm. This controls the quality of the Brep tessellation.")]
        [DefaultSettingValue("0.01")]
        [UserScopedSetting()]
        public double FacetTolerance
        {
            get { return (double)this["FacetTolerance"]; }
            set { this["FacetTolerance"] = value; }
        }

        /// <summary>
        /// When this is true, FacetTolerance applies only to bodies that have no existing
        /// tessellation.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.Inventor.UseExistingMesh")]
        [Category("Import Preferences")]
        [DisplayName("Use Existing Tessellated Brep Data")]
        [Description("Enable this to improve performance. When enabled, the existing Inventor Tessellated Brep data will be used. If there is no existing Tessellated Brep data, " +
                     "new Tessellated Brep data will be created according to the 'Tessellation Chord Height' setting.")]
        [DefaultSettingValue("True")]
        [UserScopedSetting()]
        public bool UseExistingMesh
        {
            get { return (bool)this["UseExistingMesh"]; }
            set { this["UseExistingMesh"] = value; }
        }

        /// <summary>
        /// Unlike the other keys here, this one has no Inventor segment. The default comes from
        /// nameof, so it follows the enum member if that member is renamed.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope")]
        [Category("Import Preferences")]
        [DisplayName("Import Supplemental Geometry")]
        [Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems) from top level component or all components or none.")]
        [DefaultSettingValue(nameof(EScope.TopLevel))]
        [UserScopedSetting()]
        public EScope SupplementalGeometryImportScope
        {
            // The cast expects the stored value to be an EScope member.
            get { return (EScope)this["SupplementalGeometryImportScope"]; }
            set { this["SupplementalGeometryImportScope"] = value; }
        }

        #endregion
    }
}
