using System.Drawing;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A page of a 2D document, stored as encoded image bytes.
    /// </summary>
    public interface ICadDocDocumentPage
    {
        byte[] PageImageBytes { get; }

        /// <summary>
        /// The page image, decoded from its bytes on first use.
        /// </summary>
        Image LazyLoadPageImage();
    }
}
