/*
 * Holds user-scoped CATIA import preferences: scopes for captures, views, GD&T, attributes and
 * supplemental geometry, flags for hidden bodies, attribute names and edge associations, a view
 * promotion pattern, and two tessellation controls. Every property reads and writes the inherited
 * settings indexer, keyed by its own property name, and gets its default from its
 * DefaultSettingValue attribute. The two mesh settings are guarded in two places: the MeshAngle
 * setter clamps its value, and OnSettingChanging cancels out-of-range writes to either one.
 * AcceptVisitor hands only those two mesh settings to a recipe visitor, with setters that go back
 * through the same properties and checks.
 */
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class SpatialImportPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// Holds the same string as the PreferenceKey attribute on MeshChordHeight.
        /// </summary>
        private const String MeshChordHeightKey = "Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshChordHeight";
        /// <summary>
        /// Holds the same string as the PreferenceKey attribute on MeshAngle.
        /// </summary>
        private const String MeshAngleKey = "Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshAngle";

        /// <summary>
        /// Bounds used by the MeshAngle setter. These float constants widen to double when they are
        /// passed to Math.Max and Math.Min.
        /// </summary>
        private const float MinMeshAngle = 11.25F;
        private const float MaxMeshAngle = 90F;

        /// <summary>
        /// Default strings are converted to the property type, so "All" has to name a member of
        /// EScope.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.CatiaCaptureImportScope")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Captures")]
        [Description("Specifies whether to import Captures from top level component or all components or none.")]
        [DefaultSettingValue("All")]
        [UserScopedSetting]
        public EScope CatiaCaptureImportScope
        {
            // The indexer key is the property name, not the PreferenceKey string, so renaming the
            // property also changes the stored key.
            get { return (EScope)this["CatiaCaptureImportScope"]; }
            set { this["CatiaCaptureImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.CatiaViewImportScope")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Views")]
        [Description("Specifies whether to import Views from top level component or all components or none.")]
        [DefaultSettingValue("None")]
        [UserScopedSetting]
        public EScope CatiaViewImportScope
        {
            get { return (EScope)this["CatiaViewImportScope"]; }
            set { this["CatiaViewImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.ImportHiddenBodies")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Hidden Objects")]
        [Description("If checked, all geometry objects will be imported, including those objects marked as hidden. Otherwise, hidden objects will be ignored.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        public Boolean ImportHiddenBodies
        {
            get { return (Boolean)this["ImportHiddenBodies"]; }
            set { this["ImportHiddenBodies"] = value; }
        }

        /// <summary>
        /// The maximum chord height in millimeters.
        /// </summary>
        /// <remarks>
        /// A lower value will result in a better approximation of model geometry at the cost of larger file size and slower performance.
        /// </remarks>
        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshChordHeight")]
        [Category("CATIA Integration Tessellated Brep Control Preferences")]
        [DisplayName("Tessellation Chord Height")]
        [Description("The maximum chord height in mm")]
        [DefaultSettingValue("0.2")]
        [UserScopedSetting]
        public double MeshChordHeight
        {
            // The chord height is read back as stored. OnSettingChanging rejects zero and negative
            // values.
            get { return (double)this["MeshChordHeight"]; }
            set { this["MeshChordHeight"] = value; }
        }

        /// <summary>
        /// The maximum angle in degrees between the normals of adjacent facets. Values are restricted between 11.25 and 90.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshAngle")]
        [Category("CATIA Integration Tessellated Brep Control Preferences")]
        [DisplayName("Tessellation Angle")]
        [Description("The maximum angle in degrees between the normals of adjacent facets")]
        [DefaultSettingValue("20")]
        [UserScopedSetting]
        public double MeshAngle
        {
            get { return (double)this["MeshAngle"]; }
            // Math.Max runs first and raises low values to the minimum, then Math.Min caps high
            // values. For example, 5 becomes 11.25, 95 becomes 90 and 45 stays 45.
            set { this["MeshAngle"] = Math.Min(Math.Max(value, MinMeshAngle), MaxMeshAngle); }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.ViewPromotionPattern")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Naming Pattern To Promote Views")]
        [Description("A string in the form of a regular expression that indicates a named CATPart with Captures/Views that should be promoted to the"
            + " parent assembly")]
        [DefaultSettingValue("AA001_*")]
        [UserScopedSetting]
        public String ViewPromotionPattern
        {
            // The pattern is returned exactly as stored. Nothing here compiles or checks it as a
            // regular expression.
            get { return (String)this["ViewPromotionPattern"]; }
            set { this["ViewPromotionPattern"] = value; }
        }

        protected override void OnSettingChanging(object sender, SettingChangingEventArgs e)
        {
            // The base handling runs before the mesh checks below.
            base.OnSettingChanging(sender, e);

            // Validate mesh control values
            if (e.SettingName.Equals("MeshAngle"))
            {
                // The cast expects a boxed double, which the typed properties supply. Values set
                // through the MeshAngle property are already clamped to 11.25–90, so this check
                // matters for writes made through the indexer directly. There, 95 is cancelled but
                // 5 is kept, because the accepted range here is 0–90.
                double newVal = (double)e.NewValue;
                if ((newVal < 0.0) || (newVal > 90.0))
                    e.Cancel = true;
            }
            // This is a separate check rather than an else branch; since a setting name matches at
            // most one of the two, the order has no effect.
            if (e.SettingName.Equals("MeshChordHeight"))
            {
                double newVal = (double)e.NewValue;
                // Zero and negative heights are cancelled, so a write of 0 or -0.1 leaves the
                // previous value in place. Any positive value, however small, is accepted.
                if ((newVal <= 0.0))
                    e.Cancel = true;
            }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.PmiScope")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Import GD&T")]
        [Description("Specifies whether to import GD&T data from top level component or all components or none.")]
        [DefaultSettingValue("All")]
        [UserScopedSetting]
        public EScope PmiImportScope
        {
            get { return (EScope)this["PmiImportScope"]; }
            set { this["PmiImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.AttributesScope")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Import Attributes")]
        [Description("Specifies whether to import attributes data from top level component or all components or none.")]
        [DefaultSettingValue("All")]
        [UserScopedSetting]
        public EScope AttributeImportScope
        {
            get { return (EScope)this["AttributeImportScope"]; }
            set { this["AttributeImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.PreserveImportedAttributeNames")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Preserve Top-Level Attribute Names")]
        [Description(
            "Enable this option to preserve the names of imported top-level attributes if child components contain attributes of the same name and a "
            + "different attribute type. In an assembly, components may have attributes that share the same name but may have different data types due to"
            + " attribute schema changes over the lifecycle of a product where an attribute data type may be changed from (for example) Float to String."
            + " This option is disabled by default.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        public Boolean PreserveImportedAttributeNames
        {
            // Defaults to false, so by default no attempt is made to keep top-level attribute
            // names when child components clash with them.
            get { return (Boolean)this["PreserveImportedAttributeNames"]; }
            set { this["PreserveImportedAttributeNames"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope")]
        [Category("CATIA Integration Import Preferences")]
        [DisplayName("Import Supplemental Geometry")]
        [Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems) from top level component or all components or none.")]
        [DefaultSettingValue("All")]
        [UserScopedSetting]
        public EScope SupplementalGeometryImportScope
        {
            get { return (EScope)this["SupplementalGeometryImportScope"]; }
            set { this["SupplementalGeometryImportScope"] = value; }
        }

        [Category("CATIA Integration Import Preferences")]
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.UpgradeSupplementalGeometryAssociations")]
        [DisplayName("Promote edge associations to parent entity")]
        [Description("When true, a GD&T association to an edge or point nested inside of a Supplemental Geometry (such as lines and sketches)" +
            " or Part Body will highlight the entire Supplemental Geometry or Part Body.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        public Boolean UpgradeSupplementalGeometryAssociations
        {
            get { return (Boolean)this["UpgradeSupplementalGeometryAssociations"]; }
            set { this["UpgradeSupplementalGeometryAssociations"] = value; }
        }

        public override void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
        {
            // The returned keys are looked up by property name below, so those lookups have to
            // match the property names exactly.
            var optionKeys = PreferenceOptionMapper.GetKeys(this);
               
            // The visitor gets the current value and a setter. That setter assigns through the
            // property, so any value it writes still passes through OnSettingChanging.
            visitor.VisitSimplePreference<double>(owningActionInfo, formatId, optionKeys["MeshChordHeight"], MeshChordHeight, val => MeshChordHeight = val);

            // For the angle, the setter also clamps before validation, so a visitor value of 120
            // is stored as 90. No other preference in this class is passed to the visitor.
            visitor.VisitSimplePreference<double>(owningActionInfo, formatId, optionKeys["MeshAngle"], MeshAngle, val => MeshAngle = val);
            
        }
    }
}
