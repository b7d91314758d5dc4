using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// A 2D document: named pages from one or more imported files.
    /// </summary>
    public interface ICadDocDocument
    {
        string Name { get; }

        IList<ICadDocDocumentPage> Pages { get; }
    }
}
