/*
 * User-scoped preferences for image import, stored through the base settings indexer.
 * ImageImportFormat reads RotateAngle and GroupImages when it builds pages. AcceptVisitor passes
 * only GroupImages to a recipe visitor, along with a callback that writes a new value back into
 * these settings.
 */
using System.ComponentModel;
using System.Configuration;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class ImageImportPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// This key has both a short name and a dotted full key. The converter shows enum values by
        /// their descriptions, and the default is the member named Zero.
        /// </summary>
        [PreferenceKey("RotateAngle", "Selmevex.Core.CadAdapter.Import.Image.RotateAngle")]
        [Category("Image Settings")]
        [DisplayName("Rotate Image Clockwise (degrees)")]
        [Description("Rotate image clockwise.")]
        [DefaultSettingValue("Zero")]
        [UserScopedSetting()]
        [TypeConverter(typeof(EnumDescriptionConverter))]
        public Framework.Utility.RotationAngleSetting RotateAngle
        {
            // The unboxing cast requires the stored value to be a RotationAngleSetting.
            get { return (Framework.Utility.RotationAngleSetting)this["RotateAngle"]; }
            set { this["RotateAngle"] = value; }
        }

        /// <summary>
        /// With the default false, importing several files produces a separate document for each
        /// image.
        /// </summary>
        [PreferenceKey("GroupImages")]
        [Category("Image Settings")]
        [DisplayName("Group images together")]
        [Description("When enabled, this groups all images in this import into one logical document structure. " +
                    "When disabled, the images that are imported will not be grouped together.")]
        [DefaultSettingValue("false")]
        [UserScopedSetting()]
        public bool GroupImages
        {
            get { return (bool)this["GroupImages"]; }
            set { this["GroupImages"] = value; }
        }

        /// <summary>
        /// The default limit is 4096 pixels on either the width or the height.
        /// </summary>
        [PreferenceKey("MaxSize")]
        [Category("Image Settings")]
        [DisplayName("Maximum image size")]
        [Description("Images whose width or height is larger than this many pixels are scaled down to fit.")]
        [DefaultSettingValue("4096")]
        [UserScopedSetting()]
        public int MaxSize
        {
            get { return (int)this["MaxSize"]; }
            set { this["MaxSize"] = value; }
        }

        public override void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
        {
            // Keys are looked up by property name, so renaming GroupImages also changes the nameof
            // lookup below.
            var keys = PreferenceOptionMapper.GetKeys(this);

            // The visitor gets the key, the current value and a setter, so it can change
            // GroupImages through the callback.
            visitor.VisitSimplePreference(owningActionInfo, formatId, keys[nameof(GroupImages)],
                                          GroupImages,
                                          val =>
                                          {
                                              GroupImages = val;
                                          });
        }
    }
}
