using System.Drawing;

namespace Selmevex.Core.Framework.Utility
{
    public static class RotationAngleSettingHelpers
    {
        /// <summary>
        /// The clockwise turn that a rotation setting asks for; any other angle value leaves the image unrotated.
        /// </summary>
        public static RotateFlipType GetRotateFlipType(RotationAngleSetting angle)
        {
            switch (angle)
            {
                case RotationAngleSetting.Ninty:
                    return RotateFlipType.Rotate90FlipNone;
                case RotationAngleSetting.OneEighty:
                    return RotateFlipType.Rotate180FlipNone;
                case RotationAngleSetting.TwoSeventy:
                    return RotateFlipType.Rotate270FlipNone;
                default:
                    return RotateFlipType.RotateNoneFlipNone;
            }
        }
    }
}
