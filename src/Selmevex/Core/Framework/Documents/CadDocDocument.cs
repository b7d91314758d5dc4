using System.Collections.Generic;

namespace Selmevex.Core.Framework.Documents
{
    public class CadDocDocument : ICadDocDocument
    {
        public CadDocDocument(ICadDocument cadDocument, int actionId, int importIndex, List<ICadDocDocumentPage> pages, string name, int pageUnitCount = 1)
        {
            Id = cadDocument.AllocateNewId();
            ActionId = actionId;
            ImportIndex = importIndex;
            Pages = pages;
            Name = name;
            PageUnitCount = pageUnitCount;
        }

        public int Id { get; }

        public int ActionId { get; }

        /// <summary>
        /// The position of the document's first file in a multi-file import.
        /// </summary>
        public int ImportIndex { get; }

        public IList<ICadDocDocumentPage> Pages { get; }

        public string Name { get; }

        public int PageUnitCount { get; }
    }
}
