/*
 * Checks the image and video exporters, which write each named view or each animation of a product
 * to its own file next to the requested output path. Also checks the older image readers, which
 * stay registered. Handlers returned by the factory fail with a licence error, so the tests
 * subclass them with WriteLicensed set to true to reach the writing code. Written files are opened
 * again with System.Drawing, or probed with the external ffprobe tool for video, to check size,
 * encoding and frame count.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class ImageAndVideoExportTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public ImageAndVideoExportTests(TestFiles files)
        {
            this.files = files;
        }

        // The handlers as a licensed installation runs them.
        private class LicensedPng : PngExportFileFormat { public override bool WriteLicensed => true; }
        private class LicensedBmp : BmpExportFileFormat { public override bool WriteLicensed => true; }
        private class LicensedGif : GifExportFileFormat { public override bool WriteLicensed => true; }
        private class LicensedJpeg : JpegExportFileFormat
        {
            public override bool WriteLicensed => true;

            /// <summary>
            /// Calls the handler's own image save directly, so a plain bitmap can be written at a
            /// chosen JPEG quality without a document.
            /// </summary>
            public void Save(Bitmap image, string fileName, long quality) => DoImageSave(image, fileName, new JpegExportPreferences { Quality = quality });
        }
        private class LicensedTiff : TiffExportFileFormat { public override bool WriteLicensed => true; }
        private class LicensedWmv : WmvExportFormat { public override bool WriteLicensed => true; }

        private static ICadDocument DocumentWithViews(params string[] viewNames)
        {
            // Takes a sample product and adds one shaded named view per name, all on the root
            // assembly; passing no names leaves it without named views.
            var document = ProductBuilder.FrameWithBoltsAndNut();
            var product = document.GetProduct();
            foreach (string name in viewNames)
            {
                product.CreateNamedView(name, RenderMode.Shaded, 1, product.RootAssembly);
            }
            return document;
        }

        /// <summary>
        /// These width and height options make each written image 64 by 48.
        /// </summary>
        private static readonly Dictionary<string, string> SmallImages = new Dictionary<string, string> { ["Width"] = "64", ["Height"] = "48" };

        [Theory]
        [InlineData("out.png", "PNG Image")]
        [InlineData("out.bmp", "BMP Image")]
        [InlineData("out.gif", "GIF Image")]
        [InlineData("out.jpg", "JPEG Image")]
        [InlineData("out.tif", "TIFF Image")]
        public void FromTheStartEveryImageHandlerAsksForItsLicence(string fileName, string popularName)
        {
            // These are the stock handlers from the factory, not the licensed subclasses.
            var format = CoreToolkitFactory.Instance.GetExportFormat(fileName);
            Assert.IsAssignableFrom<ImageExportFormat>(format);
            Assert.Equal(popularName, format.GetPopularName());

            // Uses action id 2; the out value is not needed.
            var result = format.WriteDocument(files.Path(fileName), DocumentWithViews("Front"), 2, out _);

            Assert.False(result.Success);
            Assert.Equal("Required license to write images could not be obtained.", result.ErrorMessage);
        }

        public static IEnumerable<object[]> LicensedImageHandlers()
        {
            yield return new object[] { new LicensedPng(), ".png", ImageFormat.Png };
            yield return new object[] { new LicensedBmp(), ".bmp", ImageFormat.Bmp };
            yield return new object[] { new LicensedGif(), ".gif", ImageFormat.Gif };
            yield return new object[] { new LicensedJpeg(), ".jpg", ImageFormat.Jpeg };
            yield return new object[] { new LicensedTiff(), ".tif", ImageFormat.Tiff };
        }

        [Theory]
        [MemberData(nameof(LicensedImageHandlers))]
        public void BehindTheLicenceEachNamedViewBecomesAPicture(CadFileFormat format, string extension, ImageFormat imageFormat)
        {
            string output = files.Path("views" + extension);

            // Each view lands in a file named from the stem, a dash, the view name and the
            // extension, in the same folder.
            var result = format.WriteDocument(output, DocumentWithViews("Front", "Top"), 2, out _, SmallImages);

            Assert.True(result.Success, result.ErrorMessage);
            foreach (string view in new[] { "Front", "Top" })
            {
                // Image.FromFile keeps the file locked until the image is disposed, hence the
                // using.
                using (var image = Image.FromFile(files.Path("views-" + view + extension)))
                {
                    // The Width and Height options set the pixel size, and the handler sets the
                    // encoding.
                    Assert.Equal(new Size(64, 48), image.Size);
                    Assert.Equal(imageFormat, image.RawFormat);
                }
            }
        }

        [Fact]
        public void BehindTheLicenceALargeGifInOneColourKeepsThatColour()
        {
            // Writes a 3100 by 3000 GIF; its centre pixel must still be the default scene
            // background colour, taken from a fresh preferences object.
            var result = new LicensedGif().WriteDocument(files.Path("large.gif"), DocumentWithViews("Front"), 2, out _,
                new Dictionary<string, string> { ["Width"] = "3100", ["Height"] = "3000" });

            Assert.True(result.Success, result.ErrorMessage);
            using (var image = new Bitmap(files.Path("large-Front.gif")))
            {
                Assert.Equal(new ImageExportPreferences().SceneBackgroundColor.ToArgb(), image.GetPixel(1550, 1500).ToArgb());
            }
        }

        [Fact]
        public void JpegQualityChangesTheEncoding()
        {
            using (var image = new Bitmap(64, 64))
            {
                for (int x = 0; x < 64; x++)
                {
                    for (int y = 0; y < 64; y++)
                    {
                        // The colours vary with position, so the image has detail for the quality
                        // setting to act on.
                        image.SetPixel(x, y, Color.FromArgb((x * 37 + y * 11) % 256, (x * y) % 256, (x + y * 53) % 256));
                    }
                }
                new LicensedJpeg().Save(image, files.Path("low.jpg"), 5);
                new LicensedJpeg().Save(image, files.Path("high.jpg"), 100);
            }

            // Quality 5 must produce less than half the bytes of quality 100.
            Assert.True(new FileInfo(files.Path("low.jpg")).Length * 2 < new FileInfo(files.Path("high.jpg")).Length);
        }

        [Fact]
        public void WithoutNamedViewsNothingIsExported()
        {
            var result = new LicensedPng().WriteDocument(files.Path("none.png"), DocumentWithViews(), 2, out _);

            // Image export needs named views, even with the licence.
            Assert.False(result.Success);
            Assert.Equal("No images will be exported since no named views exists in the document.", result.ErrorMessage);
        }

        [Fact]
        public void ViewsWithTheSameOrUnsafeNamesGetDistinctFiles()
        {
            // Passes two views called Front and one called A/B.
            var result = new LicensedPng().WriteDocument(files.Path("same.png"), DocumentWithViews("Front", "Front", "A/B"), 2, out _, SmallImages);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.True(File.Exists(files.Path("same-Front.png")));
            // The repeated name gets a _2 suffix and the slash becomes an underscore, so no file
            // is overwritten or written into a subfolder.
            Assert.True(File.Exists(files.Path("same-Front_2.png")));
            Assert.True(File.Exists(files.Path("same-A_B.png")));
        }

        /// <summary>
        /// The older handlers read more than their own format: the JPEG one also reads PNG, and the
        /// TIFF one reads BMP.
        /// </summary>
        public static IEnumerable<object[]> OldImageHandlers()
        {
            yield return new object[] { new JpegFileFormat(), ImageFormat.Jpeg, ".jpg" };
            yield return new object[] { new JpegFileFormat(), ImageFormat.Png, ".png" };
            yield return new object[] { new TiffFileFormat(), ImageFormat.Bmp, ".bmp" };
            yield return new object[] { new TiffFileFormat(), ImageFormat.Tiff, ".tif" };
        }

        [Theory]
        [MemberData(nameof(OldImageHandlers))]
        public void TheOlderImageHandlersReadAPageWithinMaxSizeAndTurned(CadFileFormat format, ImageFormat imageFormat, string extension)
        {
            string image = files.Image("old" + extension, 40, 20, imageFormat);
            var document = ProductBuilder.NewDocument();

            // MaxSize 10 scales 40 by 20 down to 10 by 5, and the quarter turn makes it 5 by 10.
            var result = format.ReadDocument(image, document, 5, new Dictionary<string, string> { ["MaxSize"] = "10", ["RotateAngle"] = "Ninty" });

            Assert.True(result.Success, result.ErrorMessage);
            var page = document.DocumentsNotDeleted.Single().Pages.Single().LazyLoadPageImage();
            Assert.Equal(new Size(5, 10), page.Size);
            // The stored page is PNG whatever the source encoding.
            Assert.Equal(ImageFormat.Png, page.RawFormat);
        }

        [Fact]
        public void TheNewerImageHandlerGoesFirstAndTheOlderStaysRegistered()
        {
            // For .jpg, the factory's first import handler is the newer one, while the older
            // handler is still among the matches.
            Assert.IsType<ImageImportFormat>(CoreToolkitFactory.Instance.GetImportFormat("scan.jpg"));
            Assert.Contains(CoreToolkitFactory.Instance.GetImportFormats("scan.jpg"), f => f is JpegFileFormat);
            Assert.IsType<PngExportFileFormat>(CoreToolkitFactory.Instance.GetExportFormat("scan.png"));
        }

        [Fact]
        public void WmvExportWritesOneVideoPerAnimation()
        {
            var document = DocumentWithViews("Front", "Top");
            var product = document.GetProduct();
            // The frame values 0.5 and 0.3 at FrameRate 10 give 5 + 3 = 8, the frame count ffprobe
            // must report below.
            var animation = new EvaluatedAnimationSequence("Assembly steps");
            animation.Add(new EvaluatedAnimationFrame(product.Views[0], 0.5));
            animation.Add(new EvaluatedAnimationFrame(product.Views[1], 0.3));
            product.Animations.Add(animation);
            var options = new Dictionary<string, string>
            {
                ["Selmevex.Core.CadAdapter.Export.Wmv.Width"] = "160",
                ["Selmevex.Core.CadAdapter.Export.Wmv.Height"] = "120",
                ["Selmevex.Core.CadAdapter.Export.Wmv.FrameRate"] = "10",
            };

            // The factory's own handler stops at the animation licence check.
            var fromTheStart = CoreToolkitFactory.Instance.GetExportFormat("out.wmv").WriteDocument(files.Path("out.wmv"), document, 2, out _, options);
            Assert.Equal("Required license to write animations could not be obtained.", fromTheStart.ErrorMessage);

            var result = new LicensedWmv().WriteDocument(files.Path("out.wmv"), document, 2, out _, options);
            Assert.True(result.Success, result.ErrorMessage);
            // ffprobe must be on the path; it prints codec, width, height and decoded frame count
            // as one CSV line for the first video stream. The file is named after the animation,
            // space included.
            var probe = Process.Start(new ProcessStartInfo("ffprobe",
                "-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,nb_read_frames -of csv=p=0 \"" + files.Path("out-Assembly steps.wmv") + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            string streams = probe.StandardOutput.ReadToEnd().Trim();
            probe.WaitForExit();
            Assert.Equal("wmv2,160,120,8", streams);
        }

        [Fact]
        public void WithoutAnimationsNoVideoIsWritten()
        {
            // Named views exist here but there are no animations, so the writer refuses.
            var result = new LicensedWmv().WriteDocument(files.Path("none.wmv"), DocumentWithViews("Front"), 2, out _);

            Assert.False(result.Success);
            Assert.Equal("No animations will be exported since no animations exist in the project.", result.ErrorMessage);
        }
    }
}
