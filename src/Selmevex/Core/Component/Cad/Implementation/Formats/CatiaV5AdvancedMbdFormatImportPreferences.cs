/*
 * Holds the user-scoped preferences for CATIA V5 advanced MBD import: body granularity, hidden
 * objects, import scopes for captures, views, GD&T, attributes and supplemental geometry, a view
 * promotion pattern, and tessellation limits. Each property reads and writes the base indexer
 * under its own property name. Attributes supply its default value and display metadata.
 * OnSettingChanging vetoes out-of-range tessellation values before they are stored. AcceptVisitor
 * passes only the two tessellation settings to a recipe visitor, with setters that write back
 * through the same properties.
 */
using Selmevex.Core.Component.Cad.UserInterface.Commands;
using Selmevex.Core.Framework.Implementation.Utility;
using Selmevex.Core.Framework.Interfaces.CommandSets;
using Selmevex.Core.Framework.Interfaces.Preferences;
using Selmevex.Core.Framework.Interfaces.Utility;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	public class CatiaV5AdvancedMbdFormatImportPreferences : CoreApplicationSettings
	{
        /// <summary>
        /// These two constants repeat the PreferenceKey strings of MeshChordHeight and MeshAngle.
        /// AcceptVisitor hands them to the recipe visitor, so they must be kept equal to those
        /// attributes.
        /// </summary>
        private const string MeshChordHeightKey = "Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshChordHeight";
        private const string MeshAngleKey = "Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshAngle";

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.ImportCATPartAsAssembly")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Granularity: Import Individual Bodies As Separate Parts")]
        [Description("If checked, each geometry body in a CATPart is imported as a separate part. Otherwise, all bodies in a CATPart are combined together into a single part.")]
        [DefaultSettingValueAttribute("true")]
        [UserScopedSettingAttribute]
        public bool ImportCATPartAsAssembly
        {
            // The indexer key is the property name, not the PreferenceKey string.
            // OnSettingChanging matches on these same names, so a rename must change both places.
            get { return (bool)this["ImportCATPartAsAssembly"]; }
            set { this["ImportCATPartAsAssembly"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.CatiaCaptureImportScope")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("CATIA Captures")]
        [Description("Specifies whether to import CATIA Captures from top level component or all components or none.")]
        [DefaultSettingValueAttribute("All")]
        [UserScopedSettingAttribute]
        public EScope CatiaCaptureImportScope
        {
            // The default "All" is stored as text and must name an EScope member for this cast to
            // succeed.
            get { return (EScope)this["CatiaCaptureImportScope"]; }
            set { this["CatiaCaptureImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.CatiaViewImportScope")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("CATIA Views")]
        [Description("Specifies whether to import CATIA Views from top level component or all components or none.")]
        [DefaultSettingValueAttribute("None")]
        [UserScopedSettingAttribute]
        public EScope CatiaViewImportScope
        {
            // Views default to None, while captures default to All, so views are skipped unless
            // the user changes this.
            get { return (EScope)this["CatiaViewImportScope"]; }
            set { this["CatiaViewImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.ImportHiddenBodies")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Hidden Objects")]
        [Description("If checked, all geometry objects will be imported, including those objects marked as hidden. Otherwise, hidden objects will be ignored.")]
        [DefaultSettingValueAttribute("true")]
        [UserScopedSettingAttribute]
        public bool ImportHiddenBodies
        {
            get { return (bool)this["ImportHiddenBodies"]; }
            set { this["ImportHiddenBodies"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshChordHeight")]
        [Category("CATIA V5 Advanced MBD Tessellated Brep Control Preferences")]
        [DisplayName("Tessellation Chord Height")]
        [Description("The maximum chord height in mm")]
        [DefaultSettingValueAttribute("0.2")]
        [UserScopedSettingAttribute]
        public double MeshChordHeight
        {
            // Assignments pass through OnSettingChanging, which cancels any value at or below
            // zero. For example, 0.2 is stored, while 0 or -1 leaves the previous value in place.
            get { return (double)this["MeshChordHeight"]; }
            set { this["MeshChordHeight"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.MeshAngle")]
        [Category("CATIA V5 Advanced MBD Tessellated Brep Control Preferences")]
        [DisplayName("Tessellation Angle")]
        [Description("The maximum angle in degrees between the normals of adjacent facets")]
        [DefaultSettingValueAttribute("20")]
        [UserScopedSettingAttribute]
        public double MeshAngle
        {
            // OnSettingChanging accepts only 0 to 90 inclusive. For example, 90 is stored and 90.5
            // is cancelled.
            get { return (double)this["MeshAngle"]; }
            set { this["MeshAngle"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.CatiaV5Advanced.ViewPromotionPattern")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Naming Pattern To Promote Views")]
        [Description("A string in the form of a regular expression that indicates a named CATPart with Captures/Views that should be promoted to the parent assembly")]
        [DefaultSettingValueAttribute("AA001_*")]
        [UserScopedSettingAttribute]
        public string ViewPromotionPattern
        {
            // Unlike the tessellation values, this string gets no check in OnSettingChanging and
            // is stored as given.
            get { return (string)this["ViewPromotionPattern"]; }
            set { this["ViewPromotionPattern"] = value; }
        }

        public CatiaV5AdvancedMbdFormatImportPreferences() : base()
		{
		}

        /// <summary>
        /// The base handler runs first, then the range checks. Each check casts NewValue to double,
        /// so it relies on these settings always being assigned as doubles.
        /// </summary>
        protected override void OnSettingChanging(object sender, SettingChangingEventArgs e)
        {
            base.OnSettingChanging(sender, e);

            // The name comparison is exact and case-sensitive. Settings with other names pass
            // through without any check here.
            if (e.SettingName.Equals("MeshAngle"))
            {
                var value = (double)e.NewValue;
                if (value < 0 || value > 90)
                {
                    // Setting Cancel stops the new value from being written, and no error is
                    // raised to the caller.
                    e.Cancel = true;
                }
            }
            if (e.SettingName.Equals("MeshChordHeight"))
            {
                var value = (double)e.NewValue;
                // Zero is rejected along with negatives, because a chord height of 0 is excluded
                // as well.
                if (value <= 0)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// This key and the next two use the shared "Import" prefix rather than the CatiaV5Advanced
        /// prefix of the settings above.
        /// </summary>
        [PreferenceKey("Selmevex.Core.CadAdapter.Import.PmiScope")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Import GD&T")]
        [Description("Specifies whether to import GD&T data from top level component or all components or none.")]
        [DefaultSettingValueAttribute("All")]
        [UserScopedSettingAttribute]
        public EScope PmiImportScope
        {
            get { return (EScope)this["PmiImportScope"]; }
            set { this["PmiImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.AttributesScope")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Import Attributes")]
        [Description("Specifies whether to import attributes data from top level component or all components or none.")]
        [DefaultSettingValueAttribute("All")]
        [UserScopedSettingAttribute]
        public EScope AttributeImportScope
        {
            get { return (EScope)this["AttributeImportScope"]; }
            set { this["AttributeImportScope"] = value; }
        }

        [PreferenceKey("Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope")]
        [Category("CATIA V5 Advanced MBD Import Preferences")]
        [DisplayName("Import Supplemental Geometry")]
        [Description("Specifies whether to import supplemental geometry data (e.g. datum planes, coord systems) from top level component or all components or none.")]
        [DefaultSettingValueAttribute("All")]
        [UserScopedSettingAttribute]
        public EScope SupplementalGeometryImportScope
        {
            get { return (EScope)this["SupplementalGeometryImportScope"]; }
            set { this["SupplementalGeometryImportScope"] = value; }
        }

        /// <summary>
        /// Only the two mesh settings are exposed. Each visit gets the owning action id unchanged,
        /// the preference key, the current value, and a lambda that assigns through the property.
        /// Visitor-supplied values therefore meet the same range checks and can be cancelled.
        /// </summary>
        public override void AcceptVisitor(int owningActionId, IRecipeVisitor visitor)
        {
            visitor.VisitSimplePreference(owningActionId, MeshChordHeightKey, MeshChordHeight, val => { MeshChordHeight = val; });
            visitor.VisitSimplePreference(owningActionId, MeshAngleKey, MeshAngle, val => { MeshAngle = val; });
        }
    }
}
