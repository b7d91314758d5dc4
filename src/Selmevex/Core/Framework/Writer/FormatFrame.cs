namespace Selmevex.Core.Framework.Writer
{
    /// <summary>
    /// An open object or list of a formatter, with what a format needs to separate its items.
    /// </summary>
    public class FormatFrame
    {
        public FormatFrame(GenericFormatter.FrameType type, string name)
        {
            Type = type;
            Name = name;
        }

        public GenericFormatter.FrameType Type { get; }

        public string Name { get; }

        public bool FirstObjectProperty { get; set; } = true;

        public bool FirstListItem { get; set; } = true;

        /// <summary>
        /// The items added to a list so far.
        /// </summary>
        public int CurrentListCount { get; set; }
    }
}
