using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A 2D document: named pages from one or more imported files, or a PDF.
    /// </summary>
    public interface ICadDocDocument : ICadEntity
    {
        IList<ICadDocDocumentPage> Pages { get; }

        /// <summary>
        /// The PDF the document was read from, or null.
        /// </summary>
        string PathToPdfFile { get; }

        int TruePageCount { get; }
    }
}
