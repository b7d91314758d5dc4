namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// Identifies a file-format handler by name.
    /// </summary>
    public sealed class FormatId
    {
        public FormatId(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }
}
