using System.Collections.Generic;

namespace Selmevex.Core.Framework.Primitives
{
    /// <summary>
    /// A link with the text shown for it.
    /// </summary>
    public class Hyperlink
    {
        public Hyperlink(string link, string text)
        {
            Link = link;
            Text = text;
        }

        public string Link { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }

    public class HyperlinkList
    {
        public List<Hyperlink> Components { get; } = new List<Hyperlink>();
    }

    /// <summary>
    /// Text that may be a link: its one component is a string, a Hyperlink or a HyperlinkList.
    /// </summary>
    public class LinkingText
    {
        public LinkingText(object component)
        {
            Components.Add(component);
        }

        public List<object> Components { get; } = new List<object>();
    }

    /// <summary>
    /// A tree of named values.
    /// </summary>
    public class SimpleTree
    {
        public SimpleTreeNode Root { get; set; }
    }

    public class SimpleTreeNode
    {
        public string Name { get; set; }

        public LinkingText Value { get; set; }

        public List<SimpleTreeNode> Nodes { get; } = new List<SimpleTreeNode>();
    }
}
