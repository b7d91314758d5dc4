namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A node of the occurrence tree that the product structure unfolds into.
    /// </summary>
    public interface ICadOccurrence : ICadEntity
    {
        /// <summary>
        /// The occurrences below this one, child occurrences included.
        /// </summary>
        System.Collections.Generic.IEnumerable<ICadOccurrence> GetSubtreeOccurrences();
    }
}
