namespace Selmevex.Core.Framework.Utility
{
    using System.ComponentModel;

    /// <summary>
    /// Image import rotation angle options
    /// </summary>
    public enum RotationAngleSetting
    {
        /// <summary>
        /// No rotation
        /// </summary>
        [Description("0")]
        Zero = 0,

        /// <summary>
        /// Rotate 90
        /// </summary>
        [Description("90")]
        Ninty,

        /// <summary>
        /// Rotate 180
        /// </summary>
        [Description("180")]
        OneEighty,

        /// <summary>
        /// Rotate 270
        /// </summary>
        [Description("270")]
        TwoSeventy,
    }
}
