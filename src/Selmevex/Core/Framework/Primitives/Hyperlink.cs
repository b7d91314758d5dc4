namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A link with the text shown for it.
    /// </summary>
    public class Hyperlink
    {
        public Hyperlink(string address, string text)
        {
            Address = address;
            Text = text;
        }

        public string Address { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }
}
