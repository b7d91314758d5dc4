namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    using Selmevex.Core.Framework.Implementation.Utility;
    using Selmevex.Core.Framework.Interfaces.Preferences;
    using Selmevex.Core.Framework.Interfaces.Utility;
    using System.ComponentModel;

    /// <summary>
    /// Image import rotation angle options
    /// </summary>
    public enum ImageImportRotationAngle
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
