/*
 * Declares the user-scoped OBJ import settings. Each property reads and writes the base settings
 * indexer under its own property name and carries a preference key, grid category, display name
 * and default. The vertex-welding and face-healing switches each show or hide their numeric
 * companion through ChangeBrowsableState. RefreshProperties.All makes the property grid re-read
 * every property after such a switch, so the change shows at once. Two body-healing options are
 * hidden from the grid but stay stored and settable from code. The file units setting defaults to
 * meters.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms.Design;

using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// This class control import preferences
  /// </summary>
  public class ObjFileFormatImportPreferences : CoreApplicationSettings
  {
    /// <summary>
    /// On by default, so welding runs on import unless the user clears it.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.WeldVerticesOption")]
    [Category("Import Preferences")]
    [DisplayName("Vertex Healing")]
    [Description("If checked, vertices that lie within a tolerance threshold (in millimeters) are welded together to help form a watertight model.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    [RefreshProperties(RefreshProperties.All)]
    [Browsable(true)]
    public bool WeldVerticesOption
    {
      get
      {
        // The cast assumes the stored value is a bool, which the "true" default supplies.
        return ((bool)(this["WeldVerticesOption"]));
      }
      set
      {
        this["WeldVerticesOption"] = value;
        // The threshold is only browsable while welding is on; it starts shown, as welding is on
        // by default.
        ChangeBrowsableState("WeldVerticesThresholdInMm", value);
      }
    }

    /// <summary>
    /// Shown by default, as welding is on, and hidden or shown through WeldVerticesOption's setter.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.WeldVerticesThresholdInMm")]
    [Category("Import Preferences")]
    [DisplayName("Vertex Size Threshold In mm")]
    [Description("Vertices that lie within a tolerance threshold (in millimeters) are welded together to help form a watertight model.")]
    [DefaultSettingValue("0.001")]
    [UserScopedSetting]
    [Browsable(true)]
    public float WeldVerticesThresholdInMm
    {
      get
      {
        // The threshold is read as a float in millimeters; the default 0.001 is one micrometer.
        return ((float)(this["WeldVerticesThresholdInMm"]));
      }
      set
      {
        this["WeldVerticesThresholdInMm"] = value;
      }
    }

    /// <summary>
    /// Turns face healing on or off; the break angle below only matters while this is on.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.FaceBreakAngleOption")]
    [Category("Import Preferences")]
    [DisplayName("Face Healing")]
    [Description("If checked, each imported OBJ group is divided into faces and edges.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    [RefreshProperties(RefreshProperties.All)]
    [Browsable(true)]
    public bool FaceBreakAngleOption
    {
      get
      {
        return ((bool)(this["FaceBreakAngleOption"]));
      }
      set
      {
        this["FaceBreakAngleOption"] = value;
        // Hides the break angle while face healing is off and shows it again when it is turned
        // back on.
        ChangeBrowsableState("FaceBreakAngleInDegrees", value);
      }
    }

    /// <summary>
    /// Shown by default, as face healing is on, and hidden or shown through FaceBreakAngleOption's
    /// setter.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.FaceBreakAngleInDegrees")]
    [Category("Import Preferences")]
    [DisplayName("Face Healing Break Angle In Degrees")]
    [Description("An angle threshold (in degrees) at which the neighboring face normals will break into a hard edge.")]
    [DefaultSettingValue("30.0")]
    [UserScopedSetting]
    [Browsable(true)]
    public float FaceBreakAngleInDegrees
    {
      get
      {
        // The value is in degrees; with the 30.0 default, neighboring faces whose normals differ
        // by more than that angle meet at a hard edge.
        return ((float)(this["FaceBreakAngleInDegrees"]));
      }
      set
      {
        this["FaceBreakAngleInDegrees"] = value;
      }
    }

    /// <summary>
    /// RefreshProperties.All is set here too, though this setter shows or hides no other property.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.BodyHealingOption")]
    [Category("Import Preferences")]
    [DisplayName("Body Healing")]
    [Description("If checked, each imported OBJ group will attempt to ensure that the object is a closed solid.")]
    [DefaultSettingValue("true")]
    [UserScopedSetting]
    [RefreshProperties(RefreshProperties.All)]
    [Browsable(true)]
    public bool BodyHealingOption
    {
      get
      {
        return ((bool)(this["BodyHealingOption"]));
      }
      set
      {
        this["BodyHealingOption"] = value;
      }
    }

    /// <summary>
    /// Browsable(false) keeps this out of the grid; it defaults to off and can only be changed from
    /// code.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.BodyHealingFillRemainingLoops")]
    [Category("Import Preferences")]
    [DisplayName("Body Healing: Fill Remaining Loops")]
    [Description("When healing a body, if necessary, fill remaining loops with triangles to ensure a closed solid.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    [Browsable(false)]
    public bool BodyHealingFillRemainingLoops
    {
      get
      {
        return ((bool)(this["BodyHealingFillRemainingLoops"]));
      }
      set
      {
        this["BodyHealingFillRemainingLoops"] = value;
      }
    }

    /// <summary>
    /// Also hidden from the grid and off by default, so faces keep their colors unless code turns
    /// this on.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.BodyHealingGenerateFaceColors")]
    [Category("Import Preferences")]
    [DisplayName("Body Healing: GenerateFaceColors")]
    [Description("When healing a body, Assign an arbitrary sequential color to each face in the mesh.")]
    [DefaultSettingValue("false")]
    [UserScopedSetting]
    [Browsable(false)]
    public bool BodyHealingGenerateFaceColors
    {
      get
      {
        return (bool)(this["BodyHealingGenerateFaceColors"]);
      }
      set
      {
        this["BodyHealingGenerateFaceColors"] = value;
      }
    }

    /// <summary>
    /// The preference key uses a body-healing name while the indexer key is "ObjFileUnits"; the
    /// default "METERS" must name a member of ObjUnits.
    /// </summary>
    [PreferenceKey("Selmevex.Core.CadAdapter.Import.BodyHealingObjFileUnits")]
    [Category("Import Preferences")]
    [DisplayName("Body Healing: Obj File Units")]
    [Description("Units to use when reading the incoming OBJ file.  Model will be stored in Meters internally")]
    [DefaultSettingValue("METERS")]
    [UserScopedSetting]
    [Browsable(true)]
    public ObjUnits ObjFileUnits
    {
      get
      {
        // Gives the units the OBJ file is read in; per the description, the model is stored in
        // meters internally whatever is chosen.
        return (ObjUnits)(this["ObjFileUnits"]);
      }
      set
      {
        this["ObjFileUnits"] = value;
      }
    }
  }
}
