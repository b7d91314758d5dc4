namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A node of the occurrence tree that the product structure unfolds into.
    /// </summary>
    public interface ICadOccurrence : ICadEntity
    {
    }
}
