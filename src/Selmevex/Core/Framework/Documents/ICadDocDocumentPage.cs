using System.Drawing;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A page of a 2D document, stored as encoded image bytes.
    /// </summary>
    public interface ICadDocDocumentPage : ICadEntity
    {
        byte[] PageImageBytes { get; }

        /// <summary>
        /// The image file the page was read from, or null.
        /// </summary>
        string PageImageFile { get; }

        ICadDocDocument ContainingDocument { get; }

        /// <summary>
        /// The page image, decoded from its bytes on first use.
        /// </summary>
        Image LazyLoadPageImage();
    }
}
