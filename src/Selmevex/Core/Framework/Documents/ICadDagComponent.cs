namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// An assembly or a part.
    /// </summary>
    public interface ICadDagComponent : ICadDagBase
    {
    }
}
