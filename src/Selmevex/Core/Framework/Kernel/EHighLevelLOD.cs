namespace Selmevex.Core.Framework.Kernel
{
    /// <summary>
    /// The tessellation levels of detail of the import options; MANUAL takes the chord height and
    /// angle as given.
    /// </summary>
    public enum EHighLevelLOD
    {
        EXTRA_LOW,
        LOW,
        MEDIUM,
        HIGH,
        EXTRA_HIGH,
        MANUAL,
    }
}
