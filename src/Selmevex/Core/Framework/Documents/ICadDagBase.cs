namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A node of the product structure (a component or an instance of one).
    /// </summary>
    public interface ICadDagBase : ICadEntity
    {
        new string Name { get; set; }

        /// <summary>
        /// The name shown and exported; it starts as the name.
        /// </summary>
        string PublishedName { get; }

        void ResetPublishedName(string publishedName);
    }
}
