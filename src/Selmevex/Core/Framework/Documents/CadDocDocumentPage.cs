/*
 * Models one page of a 2D document. It holds the page's encoded image bytes, its text regions and
 * where it came from. The page is built with its number in its source file. When a CadDocDocument
 * is constructed with it, SetContainingDocument links the page to that document and replaces the
 * number with its 1-based position there. The image is decoded only when LazyLoadPageImage is
 * first called, and the result is cached.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    public class CadDocDocumentPage : CadEntity, ICadDocDocumentPage
    {
        /// <summary>
        /// Null until LazyLoadPageImage first runs. From then on it holds the decoded image that
        /// later calls return.
        /// </summary>
        private Image pageImage;

        /// <summary>
        /// This constructor is for pages read from an image file. It chains to the other
        /// constructor with an empty text-region list. It then overwrites ImageReadSucceeded, so a
        /// failed read can mark the page as a placeholder.
        /// </summary>
        public CadDocDocumentPage(ICadDocument cadDocument, int actionId, int importIndex, int pageNumber, byte[] pageImageBytes,
                                  string pageImageFile, RotationAngleSetting rotateAngle, bool imageReadSucceeded)
            : this(cadDocument, actionId, importIndex, pageNumber, pageImageBytes, new List<ITextRegion>())
        {
            PageImageFile = pageImageFile;
            RotateAngle = rotateAngle;
            ImageReadSucceeded = imageReadSucceeded;
        }

        /// <summary>
        /// This constructor always sets ImageReadSucceeded to true. Only the file-based constructor
        /// can change it.
        /// </summary>
        public CadDocDocumentPage(ICadDocument cadDocument, int actionId, int importIndex, int pageNumber, byte[] pageImageBytes,
                                  List<ITextRegion> textRegions)
            : base((CadProduct)cadDocument.GetProduct(), StandardDynamicObjectTypes.DocumentPageType)
        {
            ActionId = actionId;
            ImportIndex = importIndex;
            PageNumber = pageNumber;
            PageImageBytes = pageImageBytes;
            TextRegions = textRegions;
            ImageReadSucceeded = true;
        }

        public override EntityType TypeOfEntity => EntityType.DocumentPage;

        public int ImportIndex { get; }

        /// <summary>
        /// The page's number in its file; its number in the document once it is in one.
        /// </summary>
        public int PageNumber { get; private set; }

        public byte[] PageImageBytes { get; }

        public List<ITextRegion> TextRegions { get; }

        public string PageImageFile { get; }

        public ICadDocDocument ContainingDocument { get; private set; }

        /// <summary>
        /// The clockwise turn already applied to the stored image.
        /// </summary>
        public RotationAngleSetting RotateAngle { get; }

        /// <summary>
        /// False when the source could not be read and the page holds a placeholder.
        /// </summary>
        public bool ImageReadSucceeded { get; }

        /// <summary>
        /// The MemoryStream is left open because GDI+ needs the stream for the image's lifetime.
        /// Null bytes make MemoryStream throw. Bytes that are not a valid image make
        /// Image.FromStream throw an ArgumentException.
        /// </summary>
        public Image LazyLoadPageImage()
        {
            return pageImage ?? (pageImage = Image.FromStream(new MemoryStream(PageImageBytes)));
        }

        /// <summary>
        /// Called by the CadDocDocument constructor. The number given here replaces the page's
        /// number in its source file.
        /// </summary>
        public void SetContainingDocument(ICadDocDocument document, int pageNumber)
        {
            ContainingDocument = document;
            PageNumber = pageNumber;
        }

        /// <summary>
        /// The document-name attribute is null until the page has a containing document.
        /// </summary>
        public override object GetAttributeValue(DynamicAttributeId attributeId)
        {
            return attributeId == StandardAttributeIds.DocumentPageDocumentName ? ContainingDocument?.Name
                 : attributeId == StandardAttributeIds.DocumentPageNumber ? PageNumber
                 : base.GetAttributeValue(attributeId);
        }
    }
}
