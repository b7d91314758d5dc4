/*
 * Imports CATIA V5 files in three steps: it copies the user's CATIA preferences into the shared
 * import options, reads the file through ReadHoopsFile, then applies any per-occurrence colour
 * overrides left on the document. The options must be filled before the read, and the colour
 * overrides are taken only after a successful read. The preferences class stores each value
 * through the settings indexer, keyed by the property's own name. Attributes declare each value's
 * default, category and display text. Only the view promotion pattern is handed to recipe
 * visitors.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class CatiaV5FileFormat : CadFileFormat
    {
        public override FormatId Id
        {
            get
            {
                return FormatIds.CatiaV5FileFormat;
            }
        }

        protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, 
                                                      ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
			// This cast expects the object built by CreateImportPreferences; any other preferences
			// type throws InvalidCastException.
			var prefs = (CatiaV5FileFormatImportPreferences)importPreferences;
			var importOpts = GetImportOptions();
			
            // Tessellation values go in first, and the chord-height check below reads its fields
            // back from this same options object.
            prefs.TransferTessellationToImportOptions(importOpts);
			
			importOpts.FlipComponentNames = prefs.FlipComponentNames;
			importOpts.IgnoreSuppressedEntities = prefs.ImportIgnoreSuppressedEntities;
            importOpts.ViewPromotionPattern = prefs.ViewPromotionPattern;
            importOpts.IncludeCATIAViews = prefs.IncludeViews;
            importOpts.IncludeCATIACaptures = prefs.IncludeCaptures;
            importOpts.FilterShownInViews = prefs.FilterShownInViews;

            // These three scopes are always set to FILE, whatever the preferences say.
            importOpts.ImportSupplementalGeometryScope = EScope.FILE;
            importOpts.ImportAttributesScope = EScope.FILE;
            importOpts.ImportPmiScope = EScope.FILE;

			// Chord height is validated only in manual level-of-detail mode with exact chord
			// height on. For example, a MeshChordHeightInMm of 0 or -1 returns a failure before
			// the file is opened, while in any other mode the value is not checked.
			if (importOpts.HoopsLevelOfDetail == (int)EHighLevelLOD.MANUAL)
			{
				if (importOpts.UseExactChordHeight && importOpts.MeshChordHeightInMm <= 0)
				{
					// Max chord height = 0.  Not valid                    
					return new CoreOutputArgs() { Success = false, ErrorMessage = "Max Chord Height cannot be 0" };
				}
			}
			
			// The result is returned unchanged, so a failed read skips the colour step and passes
			// its error straight to the caller.
			var result = ReadHoopsFile(inFileName, EInteropFormats.CATIA_V5, cadDocument, importActionId);
			
            //
            // If we received occurrence colour overrides with the imported
            // data, then apply them now
			//
            if (result.Success)
            {
                GetOccurrenceColorsFromTemporaryData(cadDocument);
            }

            return result;
	    }

        /// <summary>
        /// Rebuilds the occurrence tree before the colour map is unshelved and applied, so the
        /// overrides act on the tree as it stands after the read.
        /// </summary>
        private void GetOccurrenceColorsFromTemporaryData(ICadDocument cadDocument)
        {
            //
            // Prepare occurrence tree for access
            //
            cadDocument.GetProduct().RebuildOccurrenceTree();

            // The shelved object must be a dictionary from breadcrumb path to colour. Any other
            // type throws here, and a null value means there were no overrides, so nothing is
            // changed.
            var colourMap = (Dictionary<CadDocBreadCrumbPath, Color4f>)cadDocument.UnshelveTemporaryData();
            if (colourMap != null)
            {
                //
                // Tell Selmevex Core we want the occurrences to be
                // modified to match the colour map
                //
                cadDocument.GetProduct().ApplyOccurrenceOverrideColorMap(colourMap);
            }
        }

        public override string[] GetImportSupportedFileExtensions()
        {
            // Mixed-case extensions; whether matching ignores case is decided by the caller.
            return new string[] { ".CATPart", ".CATProduct", ".CATShape", ".cgr" };
        }

        public override string GetPopularName()
        {
            return "CATIA";
        }

        public sealed override int ReadBit
        {
            // ReadBit and WriteBit return the same value.
            get { return 16384; }
        }

        public sealed override int WriteBit
        {
            get { return 16384; }
        }

        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            return new CatiaV5FileFormatImportPreferences();
        }
    }

    /// <summary>
    /// Every property reads and writes the base settings store. The indexer key is the property's
    /// own name, while PreferenceKey carries the separate external key names.
    /// </summary>
    public class CatiaV5FileFormatImportPreferences : HoopsTessellationPreferences
    {
        [PreferenceKey("IgnoreSuppressedEntities",
                       "Selmevex.Core.CadAdapter.Import.IgnoreSuppressedEntities")]
        [Category("CATIA Import Preferences")]
        [DisplayName("Ignore Suppressed Entities")]
        [Description("Some files may contain suppressed entities that are not required.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting()]
        public bool ImportIgnoreSuppressedEntities
        {
            // The unboxing cast relies on the stored value being a bool, which the "false" default
            // provides.
            get { return (bool)this["ImportIgnoreSuppressedEntities"]; }
            set { this["ImportIgnoreSuppressedEntities"] = value; }
        }

        [PreferenceKey("FlipComponentNames",
                       "Selmevex.Core.CadAdapter.CATIA.FlipComponentNames")]
        [Category("CATIA Import Preferences")]
        [DisplayName("Flip Displayed Names")]
        [Description("Display parts with names formatted as \"Instance Name(Part Number)\" rather than the default \"Part Number(Instance Name)\"")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        public bool FlipComponentNames
        {
            get { return (bool)this["FlipComponentNames"]; }
            set { this["FlipComponentNames"] = value; }
        }

        /// <summary>
        /// The MScript form is recognised only by its '{{{' and '}}}' delimiters; any other
        /// non-empty string is treated as a regular expression matched against the owning component
        /// name.
        /// </summary>
        [PreferenceKey("ViewPromotionPattern",
                       "Selmevex.Core.CadAdapter.CATIA.ViewPromotionPattern")]
        [Category("CATIA View Import Filters")]
        [DisplayName("View Promotion Expression")]
        [Description("A string in the form of either a regular expression or an MScript expression "
                    +"that determines whether a View/Capture is promoted to the top level. "
                    +"See the Selmevex Core Workstation User Reference for a guide on MScript expressions. "
                    +"When a regular expression is used, the regular expression pattern will match against "
                    +"each view's immediate owning component name (not the view name). "
                    +"When an MScript expression is used, it must start with '{{{' and end with '}}}' "
                    +"and must evaluate to a logical true or false value. The MScript expression is "
                    +"limited to accessing only the properties called 'Name' (the view name), 'OwnerName' "
                    +"(the name of the view's owning component), and 'OwnerInstanceName' "
                    +"(the name of the view's owning instance). Other properties that "
                    +"are displayed in the Attributes tab of Selmevex Core Workstation are not available. "
                    +"Example to promote views with names containing the string 'Front' that "
                    +"exist under any component with a name containing the string 'IR_', "
                    +"and promote views with names containing the string 'Section' that exist "
                    +"under any component: "
                    +"{{{ (view.OwnerName.includes(\"IR_\") && view.Name.includes(\"Front\")) || view.Name.includes(\"Section\") }}} "
                    +"Leaving the setting empty will disable view promotion. "
                    +"CATIA captures and views can be promoted by using this setting regardless of their "
                    +"level in the assembly/part structure – there is no depth limitation. The "
                    +"names exposed by the 'Name' and 'OwnerName' properties will match the "
                    +"final view/component naming result as published by Selmevex Core.")]
        [DefaultSettingValue("")]
        [UserScopedSetting()]
        public string ViewPromotionPattern
        {
            // With the default "" this returns an empty string, which the description says
            // disables view promotion.
            get { return (string)this["ViewPromotionPattern"]; }
            set { this["ViewPromotionPattern"] = value; }
        }

        [PreferenceKey("IncludeViews",
                       "Selmevex.Core.CadAdapter.CATIA.IncludeViews")]
        [Category("CATIA View Import Filters")]
        [DisplayName("Include Views")]
        [Description("Include CATIA Views in the imported data")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        public bool IncludeViews
        {
            get { return (bool)this["IncludeViews"]; }
            set { this["IncludeViews"] = value; }
        }

        [PreferenceKey("IncludeCaptures",
                       "Selmevex.Core.CadAdapter.CATIA.IncludeCaptures")]
        [Category("CATIA View Import Filters")]
        [DisplayName("Include Captures")]
        [Description("Include CATIA Captures in the imported data")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        public bool IncludeCaptures
        {
            get { return (bool)this["IncludeCaptures"]; }
            set { this["IncludeCaptures"] = value; }
        }

        /// <summary>
        /// Unlike the other properties, this key is given with a single name.
        /// </summary>
        [PreferenceKey("FilterShownInViews")]
        [Category("CATIA View Import Filters")]
        [DisplayName("Filter Entities in Views")]
        [Description("Only import entities which are visible in at least one imported view")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        public bool FilterShownInViews
        {
            get { return (bool)this["FilterShownInViews"]; }
            set { this["FilterShownInViews"] = value; }
        }

		/// <summary>
		/// Looks up the external key names from the preference attributes, then gives the visitor
		/// the current pattern and a setter that writes a new value back into this object.
		/// ViewPromotionPattern is the only preference exposed to recipes.
		/// </summary>
		public override void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
		{
            var map = PreferenceOptionMapper.GetKeys(this);
            visitor.VisitSimplePreference(owningActionInfo, formatId, map["ViewPromotionPattern"], 
                            this.ViewPromotionPattern, (val)=>{this.ViewPromotionPattern = val;});
		}
    }
}
