/*
 * Models an imported 2D document as a named entity that owns an ordered list of pages and reports
 * its name and page count as dynamic attributes. At construction it points each page back to
 * itself and renumbers it. After that the pages know their containing document and their 1-based
 * position in it.
 */
using System.Collections.Generic;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    public class CadDocDocument : CadEntity, ICadDocDocument
    {
        /// <summary>
        /// The base product is found by casting the document's product to CadProduct. Pages that
        /// are not CadDocDocumentPage are kept in the list but are not linked back or renumbered.
        /// IndexOf returns the first match, so a page listed twice gets the number of its first
        /// position.
        /// </summary>
        public CadDocDocument(ICadDocument cadDocument, int actionId, int importIndex, List<ICadDocDocumentPage> pages, string name, int pageUnitCount = 1)
            : base((CadProduct)cadDocument.GetProduct(), StandardDynamicObjectTypes.DocumentType)
        {
            ActionId = actionId;
            ImportIndex = importIndex;
            Pages = pages;
            Name = name;
            PageUnitCount = pageUnitCount;
            foreach (var page in pages)
            {
                (page as CadDocDocumentPage)?.SetContainingDocument(this, pages.IndexOf(page) + 1);
            }
        }

        public override EntityType TypeOfEntity => EntityType.Document;

        /// <summary>
        /// The position of the document's first file in a multi-file import.
        /// </summary>
        public int ImportIndex { get; }

        public IList<ICadDocDocumentPage> Pages { get; }

        public string Name { get; }

        public int PageUnitCount { get; }

        /// <summary>
        /// This is PageUnitCount, not Pages.Count. With the default of 1, a three-page document
        /// still reports 1.
        /// </summary>
        public int TruePageCount => PageUnitCount;

        /// <summary>
        /// No import here reads PDF files, so there is none.
        /// </summary>
        public string PathToPdfFile => null;

        /// <summary>
        /// Both the document-name and the generic name attributes return Name. Every other
        /// attribute goes to the base entity.
        /// </summary>
        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.DocumentName || attributeId == StandardAttributeIds.Name ? Name
                 : attributeId == StandardAttributeIds.DocumentPageCount ? TruePageCount
                 : base.GetAttributeValue(attributeId);
        }
    }
}
