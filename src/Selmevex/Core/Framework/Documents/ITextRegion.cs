namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A region of text on a document page.
    /// </summary>
    public interface ITextRegion
    {
    }
}
