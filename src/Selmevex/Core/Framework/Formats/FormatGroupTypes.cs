namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// The groups a handler reports through GetFormatGroupType.
    /// </summary>
    public enum FormatGroupTypes : uint
    {
        Frame = 16,

        Image = 16,
    }
}
