namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A named view of the product.
    /// </summary>
    public interface INamedView : ICadEntity
    {
        string Name { get; set; }

        /// <summary>
        /// The name shown and exported; it starts as the name.
        /// </summary>
        string PublishedName { get; }

        RenderMode RenderMode { get; }

        /// <summary>
        /// The component the view belongs to.
        /// </summary>
        ICadDagComponent Owner { get; }

        /// <summary>
        /// The caps that close the view's section cuts.
        /// </summary>
        System.Collections.Generic.IList<ICadSupplementalGeometry> SectionCapGeometry { get; }
    }
}
