/*
 * Holds user-scoped tessellation settings and copies them into an ImportOptions object before an
 * import. Each property reads and writes the base settings indexer under a string key, and several
 * setters clamp or reject values before storing them. The setters of LevelOfDetail,
 * UseExactChordHeight, AnalyticalTessellation and TessellationWithGrid rerun
 * UpdateBrowsableStates, so which dependent fields a property grid shows follows the current
 * choices. The transfer method copies stored values as they are and does not apply the visibility
 * rules, so hidden fields are still passed on.
 */
using System.Configuration;
using System.ComponentModel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Kernel;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class HoopsTessellationPreferences : CoreApplicationSettings
    {
        public HoopsTessellationPreferences() : base()
        {
            // Runs once at construction so the visibility of the dependent fields matches the
            // values held at that point, not only their Browsable attributes; without it those
            // fields keep their declared visibility until one of the controlling setters is
            // called.
            UpdateBrowsableStates();
        }

        /// <summary>
        /// Copies every setting, including ones the visibility rules currently hide, such as
        /// ChordHeight under a preset level of detail. The options argument must not be null, or
        /// the first assignment throws.
        /// </summary>
        public void TransferTessellationToImportOptions(ImportOptions options)
        {
            // The enum is passed as its underlying integer value, so ImportOptions receives a
            // number, not the HoopsLOD type.
            options.HoopsLevelOfDetail = (int)LevelOfDetail;
            options.MeshChordHeightRatio = ChordHeight;
            options.MeshAngleTolerance = AngleTolerance;
            options.UseExactChordHeight = UseExactChordHeight;
            options.MeshChordHeightInMm = MaxChordHeight;
            options.AnalyticalTessellation = AnalyticalTessellation;
            options.TessellationWithGrid = TessellationWithGrid;
            options.MaximumGridStitchLength = MaximumGridStitchLength;
            options.MaximumTriangleEdgeLength = MaximumTriangleEdgeLength;
        }

        [PreferenceKeyAttribute("LevelOfDetail", "Selmevex.Core.CadAdapter.CATIA.LevelOfDetail")]
        [Category("Tessellation Preferences")]
        [DisplayName("Level Of Detail")]
        [Description("Preset level of detail at which to tessellate the incoming geometric data.\r\n" +
                     "Extra Low:   Chord Height Ratio = 50,    Angle Tolerance = 40\r\n" +
                     "Low:         Chord Height Ratio = 600,   Angle Tolerance = 40\r\n" +
                     "Medium:      Chord Height Ratio = 2000,  Angle Tolerance = 40\r\n" +
                     "High:        Chord Height Ratio = 5000,  Angle Tolerance = 30\r\n" +
                     "Extra High:  Chord Height Ratio = 10000, Angle Tolerance = 20\r\n" +
                     "Custom: No preset values, allows parameters to be set directly")]
        [DefaultSettingValue("Medium")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        [Browsable(true)]
        public HoopsLOD LevelOfDetail
        {
            get
            {
                return (HoopsLOD)this["LevelOfDetail"];
            }
            set
            {
                // The value is stored before the visibility update because UpdateBrowsableStates
                // reads it back through the LevelOfDetail getter.
                this["LevelOfDetail"] = value;
                UpdateBrowsableStates();
            }
        }

        [PreferenceKeyAttribute("ChordHeight", "Selmevex.Core.CadAdapter.CATIA.ChordHeight")]
        [Category("Tessellation Preferences")]
        [DisplayName("Chord Height Ratio")]
        [Description("Ratio of the diagonal length of the bounding box to the tessellation chord height.  Higher numbers give a more detailed tessellation.")]
        [DefaultSettingValue("2000")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public float ChordHeight
        {
            get
            {
                return (float)this["ChordHeight"];
            }
            set
            {
                // Clamps to the range 50 to 10000, the ratios of the Extra Low and Extra High
                // presets. For example, 20 is stored as 50, 12000 as 10000, and 3000 is stored
                // unchanged.
                this["ChordHeight"] = System.Math.Min(System.Math.Max(value, 50f), 10000f);
            }
        }

        [PreferenceKeyAttribute("AngleTolerance", "Selmevex.Core.CadAdapter.CATIA.AngleTolerance")]
        [Category("Tessellation Preferences")]
        [DisplayName("Angle Tolerance")]
        [Description("Maximum angle between two line segments in tessellation.  Lower numbers give a more detailed tessellation.")]
        [DefaultSettingValue("40")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public float AngleTolerance
        {
            get
            {
                return (float)this["AngleTolerance"];
            }
            set
            {
                // Clamps to the range 10 to 40. For example, 5 is stored as 10 and 45 as 40, so a
                // custom tolerance never goes above the coarsest preset value.
                this["AngleTolerance"] = System.Math.Min(System.Math.Max(value, 10f), 40f);
            }
        }

        [PreferenceKeyAttribute("UseExactChordHeight")]
        [Category("Tessellation Preferences")]
        [DisplayName("Use Exact Chord Height")]
        [Description("Set to true to specify Max Chord Height instead of Chord Height Ratio")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public bool UseExactChordHeight
        {
            get
            {
                return (bool)this["UseExactChordHeight"];
            }
            set
            {
                // Stored before the visibility update, which reads it back to choose between
                // ChordHeight and MaxChordHeight.
                this["UseExactChordHeight"] = value;
                UpdateBrowsableStates();
            }
        }

        [PreferenceKeyAttribute("MaxChordHeight")]
        [Category("Tessellation Preferences")]
        [DisplayName("Chord Height In mm")]
        [Description("Precise Maximum Chord Height specified in millimeters, smaller values give finer tessellation.  Be careful, " +
                     "setting this value too small for your model could result in extremely large tessellation sizes.")]
        [DefaultSettingValue("0")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        [Browsable(false)]
        public float MaxChordHeight
        {
            get
            {
                return (float)this["MaxChordHeight"];
            }
            set
            {
                // A negative height is stored as 0, which is also the default, rather than being
                // rejected like the grid and edge lengths.
                this["MaxChordHeight"] = (value < 0) ? 0 : value;
            }
        }

        [PreferenceKeyAttribute("AnalyticalTessellation")]
        [Category("Tessellation Preferences")]
        [DisplayName("Analytical Tessellation")]
        [Description("If true, apply a heavier-weight tessellation with a level of detail more suitable for analysis.  \n" +
                     "If false, apply a lighter-weight tessellation more suitable for visualization.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [RefreshProperties(RefreshProperties.All)]
        public bool AnalyticalTessellation
        {
            get
            {
                return (bool)this["AnalyticalTessellation"];
            }
            set
            {
                // Stored before the visibility update so that UpdateBrowsableStates reads the new
                // value.
                this["AnalyticalTessellation"] = value;
                UpdateBrowsableStates();
            }
        }

        [PreferenceKeyAttribute("TessellationWithGrid")]
        [Category("Tessellation Preferences")]
        [DisplayName("Grid-Aligned Tessellation")]
        [Description("Allows creation of more regular triangles based on grid-based point placement.\r\n\r\n" +
                     "Note: If enabled, this setting overrides Analytical Tessellation.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.All)]
        [System.ComponentModel.DataAnnotations.Display(Order = 1)]
        public bool TessellationWithGrid
        {
            get
            {
                return (bool)this["TessellationWithGrid"];
            }
            set
            {
                // Stored first because UpdateBrowsableStates reads this flag to decide whether
                // MaximumGridStitchLength is shown.
                this["TessellationWithGrid"] = value;
                UpdateBrowsableStates();
            }
        }

        [PreferenceKeyAttribute("MaximumGridStitchLength")]
        [Category("Tessellation Preferences")]
        [DisplayName("Maximum Grid Stitch Length")]
        [Description("Maximum value used for the grid spacing when Grid-Aligned Tessellation is enabled. Setting this value to 0 will disable the constraint.\r\n\r\n" +
                     "Warning: Setting this option to a very small value may lead to long import times due to a large amount of points.")]
        [DefaultSettingValue("0")]
        [UserScopedSetting]
        [Browsable(false)]
        [RefreshProperties(RefreshProperties.All)]
        [System.ComponentModel.DataAnnotations.Display(Order = 2)]
        public double MaximumGridStitchLength
        {
            get
            {
                return (double)this["MaximumGridStitchLength"];
            }
            set
            {
                // A negative value is silently ignored and the previous value is kept. For
                // example, setting -1 after 2.5 leaves 2.5 stored, and 0 is accepted.
                if (value >= 0)
                {
                    this["MaximumGridStitchLength"] = value;
                }
            }
        }

        [PreferenceKeyAttribute("MaximumTriangleEdgeLength")]
        [Category("Tessellation Preferences")]
        [DisplayName("Maximum Edge Length")]
        [Description("Maximum length of triangle edges. Setting this value to 0 will disable the constraint.\r\n\r\n" +
                     "Warning: Setting this option to a very small value may lead to long import times due to a large amount of triangles.")]
        [DefaultSettingValue("0")]
        [UserScopedSetting]
        [Browsable(true)]
        [RefreshProperties(RefreshProperties.All)]
        public double MaximumTriangleEdgeLength
        {
            get
            {
                return (double)this["MaximumTriangleEdgeLength"];
            }
            set
            {
                // Same rule as the grid stitch length: a negative value leaves the stored value
                // unchanged, and 0 is accepted.
                if (value >= 0)
                {
                    this["MaximumTriangleEdgeLength"] = value;
                }
            }
        }

        /// <summary>
        /// Derives each dependent field's visibility from the controlling settings. Only the Custom
        /// level of detail shows AngleTolerance and UseExactChordHeight. Within Custom,
        /// UseExactChordHeight makes exactly one of ChordHeight and MaxChordHeight visible. For
        /// example, Custom with exact height set shows MaxChordHeight and hides ChordHeight, while
        /// Medium hides all four whatever the exact-height flag holds.
        /// </summary>
        private void UpdateBrowsableStates()
        {
            bool detailEnabled = LevelOfDetail == HoopsLOD.Custom;
            bool useExact = UseExactChordHeight;
            // The two chord height fields are mutually exclusive under Custom, so the user edits
            // either the ratio or the height in millimeters, never both.
            ChangeBrowsableState("ChordHeight", detailEnabled && !useExact);
            ChangeBrowsableState("AngleTolerance", detailEnabled);
            ChangeBrowsableState("UseExactChordHeight", detailEnabled);
            ChangeBrowsableState("MaxChordHeight", (detailEnabled && useExact));

            bool isAnalytical = AnalyticalTessellation;
            bool isGridEnabled = TessellationWithGrid;
            // The grid stitch length is shown only while grid-aligned tessellation is enabled;
            // MaximumTriangleEdgeLength is not toggled here and keeps its declared visibility.
            ChangeBrowsableState("MaximumGridStitchLength", isGridEnabled);
        }
    }
}
