/*
 * Holds the user-scoped settings that WmvExportFormat reads for each export: image size,
 * background color and frame rate. Each property reads and writes the base settings indexer under
 * its property name, and the getters cast the stored value to the property's type.
 */
using System.ComponentModel;
using System.Configuration;
using System.Drawing;

using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// Setting class for WMV export.
  /// </summary>
  /// <remarks>
  /// All of the public properties are user settings of this class.
  /// </remarks>
  public class WmvExportPreferences : CoreApplicationSettings
  {
    /// <summary>
    /// Height and Width both size the rendered images and, cast to uint, the video writer's frames;
    /// the default is 640 by 480.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Export.Wmv.Height")]
    [Category("Animation Settings")]
    [DisplayName("Height")]
    [Description("Specifies the height of the exported animations.")]
    [DefaultSettingValue("480")]
    [UserScopedSetting]
    public int Height
    {
      get
      {
        return ((int)(this["Height"]));
      }
      set
      {
        this["Height"] = value;
      }
    }

    [PreferenceKey("Selmevex.Core.CadAdapter.Export.Wmv.Width")]
    [Category("Animation Settings")]
    [DisplayName("Width")]
    [Description("Specifies the width of the exported animations.")]
    [DefaultSettingValue("640")]
    [UserScopedSetting]
    public int Width
    {
      get
      {
        return ((int)(this["Width"]));
      }
      set
      {
        this["Width"] = value;
      }
    }

    /// <summary>
    /// The default is stored as a numeric string; the getter casts the stored value to Color, and
    /// the exporter passes it to the image generator as the scene background.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Export.Wmv.SceneBackgroundColor")]
    [Category("Animation Settings")]
    [DisplayName("Background Color")]
    [Description("The color to use for the animation background.")]
    [DefaultSettingValue("-3613456")]
    [UserScopedSetting]
    [Browsable(true)]
    public Color SceneBackgroundColor
    {
      get
      {
        return ((Color)(this["SceneBackgroundColor"]));
      }
      set
      {
        this["SceneBackgroundColor"] = value;
      }
    }



    /// <summary>
    /// Values of zero or below are replaced by 1 at export time. The rate also sets how many frames
    /// progress expects: 30 fps over 4 seconds of animation gives 120.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Export.Wmv.FrameRate")]
    [Category("Animation Settings")]
    [DisplayName("Frames Per Second")]
    [Description("The video file frame rate (number of frames per second).")]
    [DefaultSettingValue("30")]
    [UserScopedSetting]
    public int FrameRate
    {
      get
      {
        // Read once per export; the exporter passes it to both the frame generator and the file
        // writer.
        return ((int)(this["FrameRate"]));
      }
      set
      {
        this["FrameRate"] = value;
      }
    }
  }
}
