/*
 * Exercises the generic file import and the image import through the factory's first handler for
 * each file name, and checks what each read adds to a fresh document. The checks cover file
 * entries with their action ids, one document and page per image, grouped documents, rotated page
 * images and option validation. Several cases pass a pipe-separated list of paths as one file
 * name, and such a read still reports a single success flag and error message.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class GenericAndImageImportTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public GenericAndImageImportTests(TestFiles files)
        {
            this.files = files;
        }

        /// <summary>
        /// Uses the first handler the factory returns for the name, so these tests depend on that
        /// ordering; actionId defaults to 1 and options to none.
        /// </summary>
        private static IOutputArgs Read(string fileName, ICadDocument document, int actionId = 1, Dictionary<string, string> options = null)
        {
            return CoreToolkitFactory.Instance.GetImportFormat(fileName).ReadDocument(fileName, document, actionId, options);
        }

        [Fact]
        public void GenericImportAddsFilesThatNoOtherHandlerTakes()
        {
            var document = ProductBuilder.NewDocument();
            string text = files.Text("notes.txt", "notes");
            // The first handler for .pdf is the generic one, so this file is stored as a plain
            // file entry even though it starts like a PDF.
            string pdf = files.Text("drawing.pdf", "%PDF-1.4");

            Assert.IsType<GenericFileImportFormat>(CoreToolkitFactory.Instance.GetImportFormat(pdf));
            Assert.True(Read(text, document, 1).Success);
            Assert.True(Read(pdf, document, 2).Success);

            // Files keep the order of the reads, and each entry records the action id it was read
            // under.
            Assert.Equal(new[] { text, pdf }, document.Files.Select(f => f.FilePath));
            Assert.Equal(new[] { 1, 2 }, document.Files.Select(f => f.ActionId));
        }

        [Fact]
        public void GenericImportRejectsExecutablesAndMissingFilesButKeepsTheOthers()
        {
            var document = ProductBuilder.NewDocument();
            // The mixed-case "Exe" extension is still refused, so the extension check ignores
            // case.
            string exe = files.Text("tool.Exe", "MZ");
            string script = files.Text("run.js", "x");
            string good = files.Text("keep.txt", "keep");
            string missing = files.Path("missing.doc");

            var result = Read(exe, document);
            Assert.False(result.Success);
            Assert.Equal("File extension not supported.", result.ErrorMessage);

            // With a pipe-separated list, the error names the missing file, and only keep.txt ends
            // up in Files, so the .js file is dropped too without being the reported error.
            result = Read(string.Join("|", script, good, missing), document);
            Assert.False(result.Success);
            Assert.Equal("File '" + missing + "' does not exist.", result.ErrorMessage);
            Assert.Equal(new[] { good }, document.Files.Select(f => f.FilePath));
        }

        [Fact]
        public void ImageImportMakesOnePagePerImage()
        {
            var document = ProductBuilder.NewDocument();
            string png = files.Image("front.png", 40, 20, ImageFormat.Png);
            string jpeg = files.Image("back.jpg", 30, 10, ImageFormat.Jpeg);

            Assert.IsType<ImageImportFormat>(CoreToolkitFactory.Instance.GetImportFormat(png));
            Assert.True(Read(png, document, 1).Success);
            Assert.True(Read(jpeg, document, 2).Success);

            var documents = document.DocumentsNotDeleted.ToList();
            // Each image becomes its own document, named after the file name without its
            // extension.
            Assert.Equal(new[] { "front", "back" }, documents.Select(d => d.Name));
            Assert.All(documents, d => Assert.Single(d.Pages));
            // The stored page keeps the source pixel width (30 here) and the source encoding: JPEG
            // for this page, PNG for the first.
            var backPage = documents[1].Pages[0].LazyLoadPageImage();
            Assert.Equal(30, backPage.Width);
            Assert.Equal(ImageFormat.Jpeg, backPage.RawFormat);
            Assert.Equal(ImageFormat.Png, documents[0].Pages[0].LazyLoadPageImage().RawFormat);
        }

        [Fact]
        public void GroupImagesDecidesBetweenOneDocumentAndOneDocumentPerImage()
        {
            string both = string.Join("|", files.Image("one.png", 8, 8, ImageFormat.Png), files.Image("two.png", 8, 8, ImageFormat.Png));

            var grouped = ProductBuilder.NewDocument();
            Assert.True(Read(both, grouped, 1, new Dictionary<string, string> { ["GroupImages"] = "true" }).Success);
            // With GroupImages set to true, both images go into one document named after the first
            // file, with one page each.
            var document = Assert.Single(grouped.DocumentsNotDeleted);
            Assert.Equal("one", document.Name);
            Assert.Equal(2, document.Pages.Count);

            var separate = ProductBuilder.NewDocument();
            Assert.True(Read(both, separate, 1, new Dictionary<string, string> { ["GroupImages"] = "false" }).Success);
            Assert.Equal(new[] { "one", "two" }, separate.DocumentsNotDeleted.Select(d => d.Name));
        }

        /// <summary>
        /// The key matches in short, fully qualified and lower-case form. A 40 by 20 image turned
        /// by "Ninty" or 270 comes out 20 by 40, while "OneEighty" keeps it 40 by 20.
        /// </summary>
        [Theory]
        [InlineData("RotateAngle", "Ninty", 20, 40)]
        [InlineData("Selmevex.Core.CadAdapter.Import.Image.RotateAngle", "270", 20, 40)]
        [InlineData("rotateangle", "OneEighty", 40, 20)]
        public void RotateAngleTurnsTheStoredPageImage(string key, string value, int width, int height)
        {
            var document = ProductBuilder.NewDocument();
            string png = files.Image("turn.png", 40, 20, ImageFormat.Png);

            Assert.True(Read(png, document, 1, new Dictionary<string, string> { [key] = value }).Success);

            var page = (CadDocDocumentPage)document.DocumentsNotDeleted.Single().Pages.Single();
            Assert.Equal(width, page.LazyLoadPageImage().Width);
            Assert.Equal(height, page.LazyLoadPageImage().Height);
            Assert.NotEqual(RotationAngleSetting.Zero, page.RotateAngle);
        }

        [Fact]
        public void AnUnreadableImageKeepsAPlaceholderPage()
        {
            var document = ProductBuilder.NewDocument();
            string broken = files.Text("broken.png", "not an image");

            // The read still succeeds on content that is not an image; the page is kept and
            // flagged as not read.
            Assert.True(Read(broken, document).Success);

            var page = (CadDocDocumentPage)document.DocumentsNotDeleted.Single().Pages.Single();
            Assert.False(page.ImageReadSucceeded);
        }

        [Fact]
        public void AnInvalidOptionValueFailsTheReadWithItsKey()
        {
            var result = Read(files.Image("bad.png", 4, 4, ImageFormat.Png), ProductBuilder.NewDocument(), 1, new Dictionary<string, string> { ["GroupImages"] = "maybe" });

            Assert.False(result.Success);
            // A value that is neither true nor false fails the whole read, and the message quotes
            // both the value and the key.
            Assert.Equal("Invalid value 'maybe' for option 'GroupImages'.", result.ErrorMessage);
        }
    }
}
