using System.ComponentModel;

namespace Selmevex.Core.Framework.Kernel
{
    /// <summary>
    /// The level-of-detail setting; each value is the EHighLevelLOD it stands for.
    /// </summary>
    public enum HoopsLOD
    {
        [Description("Extra Low")]
        ExtraLow = EHighLevelLOD.EXTRA_LOW,

        [Description("Low")]
        Low = EHighLevelLOD.LOW,

        [Description("Medium")]
        Medium = EHighLevelLOD.MEDIUM,

        [Description("High")]
        High = EHighLevelLOD.HIGH,

        [Description("Extra High")]
        ExtraHigh = EHighLevelLOD.EXTRA_HIGH,

        [Description("Custom")]
        Custom = EHighLevelLOD.MANUAL,
    }
}
