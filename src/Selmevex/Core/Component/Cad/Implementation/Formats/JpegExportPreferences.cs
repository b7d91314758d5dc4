/*
 * Adds a JPEG quality setting, from 0 to 100 with a default of 90, to the image export settings.
 * It is stored as a long and handed straight to the encoder quality parameter.
 */
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class JpegExportPreferences : ImageExportPreferences
    {
        #region Accessors

        [PreferenceKeyAttribute("Selmevex.Core.CadAdapter.Export.Image.Jpeg.Quality")]
        [Category("JPEG"), DisplayName("Quality"),
        Description("Specifies the quality of the exported images as a percentage from 0-100."),
        DefaultSettingValue("90"), UserScopedSetting]
        public long Quality
        {
            // The cast requires a long in the store; an int stored here would throw
            // InvalidCastException.
            get { return (long)this["Quality"]; }
            set { this["Quality"] = value; }
        }

        #endregion
    }
}
