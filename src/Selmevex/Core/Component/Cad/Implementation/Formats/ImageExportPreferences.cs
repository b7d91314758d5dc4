/*
 * Holds the image export settings read by ImageExportFormat to build its generator: pixel width
 * and height, and background colour. Each value is stored in the settings indexer under its
 * property name, with defaults written as strings. JpegExportPreferences adds a quality setting on
 * top of these.
 */
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class ImageExportPreferences : CoreApplicationSettings
    {
        #region Accessors

        [PreferenceKeyAttribute("Height", "Selmevex.Core.CadAdapter.Export.Image.Height")]
        [Category("Image Settings"), DisplayName("Height"),
        Description("Specifies the height of the exported images."),
        DefaultSettingValue("840"), UserScopedSetting]
        public int Height
        {
            // The cast requires the stored value to be an int; any other stored type throws
            // InvalidCastException.
            get { return (int)this["Height"]; }
            set { this["Height"] = value; }
        }

        [PreferenceKeyAttribute("Width", "Selmevex.Core.CadAdapter.Export.Image.Width")]
        [Category("Image Settings"), DisplayName("Width"),
        Description("Specifies the width of the exported images."),
        DefaultSettingValue("1390"), UserScopedSetting]
        public int Width
        {
            get { return (int)this["Width"]; }
            set { this["Width"] = value; }
        }

        [PreferenceKeyAttribute("BackgroundColor", "Selmevex.Core.CadAdapter.Export.Image.SceneBackgroundColor")]
        [Category("Image Settings"), DisplayName("Background Color"),
        Description("The color to use for the image background."),
        DefaultSettingValue("-3613456"), UserScopedSetting,
        Browsable( true )]
        public Color SceneBackgroundColor
        {
            // The stored value must already be a Color, so the numeric default has to be converted
            // to a Color before this cast can succeed.
            get { return (Color)this["SceneBackgroundColor"]; }
            set { this["SceneBackgroundColor"] = value; }
        }

        #endregion
    }
}
