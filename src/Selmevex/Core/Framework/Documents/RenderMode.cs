namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// How a view is drawn.
    /// </summary>
    public enum RenderMode
    {
        Default,
        Shaded,
        Illustration,
    }
}
