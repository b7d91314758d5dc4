using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    public class CadDocDocumentPage : ICadDocDocumentPage
    {
        private Image pageImage;

        public CadDocDocumentPage(ICadDocument cadDocument, int actionId, int importIndex, int pageNumber, byte[] pageImageBytes,
                                  string sourceFileName, RotationAngleSetting rotateAngle, bool imageReadSucceeded)
            : this(cadDocument, actionId, importIndex, pageNumber, pageImageBytes, new List<ITextRegion>())
        {
            SourceFileName = sourceFileName;
            RotateAngle = rotateAngle;
            ImageReadSucceeded = imageReadSucceeded;
        }

        public CadDocDocumentPage(ICadDocument cadDocument, int actionId, int importIndex, int pageNumber, byte[] pageImageBytes,
                                  List<ITextRegion> textRegions)
        {
            Id = cadDocument.AllocateNewId();
            ActionId = actionId;
            ImportIndex = importIndex;
            PageNumber = pageNumber;
            PageImageBytes = pageImageBytes;
            TextRegions = textRegions;
            ImageReadSucceeded = true;
        }

        public int Id { get; }

        public int ActionId { get; }

        public int ImportIndex { get; }

        public int PageNumber { get; }

        public byte[] PageImageBytes { get; }

        public List<ITextRegion> TextRegions { get; }

        public string SourceFileName { get; }

        /// <summary>
        /// The clockwise turn already applied to the stored image.
        /// </summary>
        public RotationAngleSetting RotateAngle { get; }

        /// <summary>
        /// False when the source could not be read and the page holds a placeholder.
        /// </summary>
        public bool ImageReadSucceeded { get; }

        public Image LazyLoadPageImage()
        {
            return pageImage ?? (pageImage = Image.FromStream(new MemoryStream(PageImageBytes)));
        }
    }
}
