/*
 * Tests publishing to a local server replacement, which each test instance starts on a free
 * loopback port with the single template t1. LicensedMBEWebFormat swaps in an HtmlFormat that
 * passes its licence check. Publish fills in the server address, user and encrypted password,
 * writes the document, and returns the content item the server stored under the document id it got
 * back. Other tests cover the template listing with good, wrong and unreachable settings, and the
 * command-line entry point without licences. A last test checks that HtmlFormat joins the
 * factory's formats only while its environment variable is set. Dispose stops the server after
 * every test.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CollaborateServerReplacement;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class PublishingTests : IClassFixture<TestFiles>, IDisposable
    {
        /// <summary>
        /// These are the credentials the server replacement is started with; Connection can swap in
        /// another password to get a 401.
        /// </summary>
        private const string User = "publisher";
        private const string Password = "s3cret";
        private readonly TestFiles files;
        private readonly CollaborateServer server;

        public PublishingTests(TestFiles files)
        {
            this.files = files;
            // Port 0 lets the system choose a free port. The probe is stopped before the server
            // starts so the server can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new CollaborateServer(port, User, Password);
            // With a single template, the listing test can compare the whole list as one joined
            // string.
            server.Templates.Add(new CollaborateServer.Template { Id = "t1", Name = "Assembly sheet" });
            server.Start();
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts one server and disposes
        /// it here.
        /// </summary>
        public void Dispose() => server.Dispose();

        /// <summary>
        /// The publishing settings for the server replacement.
        /// </summary>
        private MBEWebExportPreferences Connection(string password = Password)
        {
            return new MBEWebExportPreferences { ServerBaseUrl = server.BaseUrl, ServerUsername = User, ServerPassword = password, ServerTimeout = 10 };
        }

        /// <summary>
        /// Writes behind the licence check, as a licensed installation would.
        /// </summary>
        private class LicensedHtmlFormat : HtmlFormat
        {
            public override bool WriteLicensed => true;
        }

        /// <summary>
        /// Publishes through an HtmlFormat that writes behind the licence check.
        /// </summary>
        private class LicensedMBEWebFormat : MBEWebFormat
        {
            /// <summary>
            /// Overriding only the factory method sends the HTML write through the licensed
            /// subclass and leaves the rest of MBEWebFormat unchanged.
            /// </summary>
            protected override HtmlFormat CreateHtmlFormat() => new LicensedHtmlFormat();
        }

        /// <summary>
        /// Publishes the document as model.html to the server replacement with the options, and
        /// gives back the content item the server holds.
        /// </summary>
        private CollaborateServer.ContentItem Publish(ICadDocument document, Dictionary<string, string> options)
        {
            options["ServerBaseUrl"] = server.BaseUrl;
            options["ServerUsername"] = User;
            // The option carries the encrypted form the preferences produce, not the plain
            // password.
            options["ServerPassword"] = Connection().EncryptedServerPassword;
            // Action id 9 is used for the write. documentId comes back as the key under which the
            // server holds the new content item, and on failure the assertion shows ErrorMessage.
            var result = new LicensedMBEWebFormat().WriteDocument(files.Path("model.html"), document, 9, out string documentId, options);
            Assert.True(result.Success, result.ErrorMessage);
            return server.ContentItems[documentId];
        }

        [Fact]
        public void TheTemplateListComesFromTheServerAndFailuresCarryItsMessage()
        {
            var services = new MBEWebFormat.MBEWebServices();

            // The service signals failure by setting Success to false and filling ErrorMessage on
            // the result it is given, so each call starts with a fresh result that reads as
            // success.
            IOutputArgs result = new CoreOutputArgs { Success = true };
            var templates = services.GetListOfTemplates(Connection(), result).ToList();
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal("t1 Assembly sheet", string.Join(";", templates.Select(t => t.TemplateId + " " + t.Name)));

            result = new CoreOutputArgs { Success = true };
            // A wrong password gives an empty list and the server's 401 text, prefixed with its
            // base URL.
            Assert.Empty(services.GetListOfTemplates(Connection("wrong"), result));
            Assert.False(result.Success);
            Assert.Equal($"The Collaborate server at {server.BaseUrl} answered 401: Invalid user name or password.", result.ErrorMessage);

            var unreachable = Connection();
            // The test expects nothing to listen on loopback port 1. The message then starts with
            // the could-not-be-reached prefix and ends with the transport's own error text, hence
            // StartsWith.
            unreachable.ServerBaseUrl = "http://127.0.0.1:1/";
            result = new CoreOutputArgs { Success = true };
            services.GetListOfTemplates(unreachable, result);
            Assert.False(result.Success);
            Assert.StartsWith("The Collaborate server at http://127.0.0.1:1/ could not be reached: ", result.ErrorMessage);
        }

        [Fact]
        public void BehindTheLicenceTheContentItemIsCreatedOnTheServersTemplateWithItsThumbnail()
        {
            // TemplateId selects the server's template t1. The thumbnail is the item's only file,
            // and its size follows the two thumbnail options.
            var published = Publish(ProductBuilder.FrameWithBoltsAndNut(), new Dictionary<string, string>
            {
                ["TemplateId"] = "t1",
                ["ContentName"] = "Bracket",
                ["ThumbnailWidth"] = "64",
                ["ThumbnailHeight"] = "48",
            });

            Assert.Equal("Bracket", published.Name);
            Assert.Equal("t1", published.TemplateId);
            Assert.Equal("content_thumbnail.png", string.Join(",", published.Files.Keys));
            // Decoding the uploaded bytes as an image proves they form a 64 by 48 picture.
            using (var thumbnail = new System.Drawing.Bitmap(new MemoryStream(published.Files["content_thumbnail.png"])))
            {
                Assert.Equal(new System.Drawing.Size(64, 48), thumbnail.Size);
            }
        }

        [Fact]
        public void BehindTheLicenceThePackageIsPublishedComponentByComponentWithTheLocalTemplate()
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();
            var product = document.GetProduct();
            ((Selmevex.Core.Component.Cad.Implementation.Documents.CadPart)((ICadPartOccurrence)product.AllOccurrencesExceptRoot.OfType<ICadPartOccurrence>().First()).ReferencedPart)
                .AddNamedBodyWithoutFacePidOffsets(ProductBuilder.Cube(), "Solid1");
            product.CreateNamedView("Front", RenderMode.Shaded, 1, product.RootAssembly);
            product.CreateNamedView("Top", RenderMode.Shaded, 1, product.RootAssembly);
            product.RebuildOccurrenceTree();
            string image = files.Image("sheet.png", 40, 20, ImageFormat.Png);
            // The image and the text file are imported into the same document under action ids 2
            // and 3. The assertions below expect them as components named sheet and manual.txt.
            Assert.True(CoreToolkitFactory.Instance.GetImportFormat(image).ReadDocument(image, document, 2).Success);
            string manual = files.Text("manual.txt", "read me");
            Assert.True(CoreToolkitFactory.Instance.GetImportFormat(manual).ReadDocument(manual, document, 3).Success);
            string templateDirectory = Path.Combine(files.Directory, "template");
            // In the local template folder, viewer.html is uploaded as model.html and
            // scripts/viewer.js keeps its relative path, as the item's file list shows.
            Directory.CreateDirectory(Path.Combine(templateDirectory, "scripts"));
            File.WriteAllText(Path.Combine(templateDirectory, "viewer.html"), "<html>viewer</html>");
            File.WriteAllText(Path.Combine(templateDirectory, "scripts", "viewer.js"), "// viewer");
            string attachment = files.Text("datasheet.txt", "attached");

            var published = Publish(document, new Dictionary<string, string>
            {
                ["Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.TemplateFile"] = Path.Combine(templateDirectory, "viewer.html"),
                ["Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.Attachments"] = attachment,
            });

            Assert.Equal("model", published.Name);
            // With a local template file, no server template id is set, and the content name comes
            // from the output file name without its extension.
            Assert.Null(published.TemplateId);
            // Sorts and joins one component's file names with commas; Single throws when the name
            // matches no component or more than one.
            string Files(string name) => string.Join(",", published.Components.Single(c => c.Name == name).Files.Keys.OrderBy(k => k));
            Assert.Equal("selmevex_workspace_attributes.json", Files("selmevex_workspace_attributes"));
            Assert.Contains("gltf/scene.gltf", Files("My Assembly"));
            Assert.Contains("published_data.json", Files("My Assembly"));
            Assert.Contains("published_data.json", Files("sheet"));
            Assert.Contains("primaryFiles/manual.txt", Files("manual.txt"));
            Assert.Contains("primaryFiles/datasheet.txt", Files("datasheet.txt"));
            // These are the item-level files: the thumbnail, the template saved as model.html, and
            // its script. Component files are checked separately above.
            Assert.Equal("content_thumbnail.png,model.html,scripts/viewer.js", string.Join(",", published.Files.Keys.OrderBy(k => k)));
            Assert.Equal("<html>viewer</html>", System.Text.Encoding.UTF8.GetString(published.Files["model.html"]));
        }

        [Fact]
        public void BehindTheLicenceAnEmptyTemplateFileMeansNoneAndTheCutViewsCapsGoAfterEveryWrite()
        {
            var document = ProductBuilder.NewDocument();
            var product = document.GetProduct();
            var part = product.CreateCadPart();
            part.Name = "Cube";
            part.AddNamedBodyWithoutFacePidOffsets(ProductBuilder.Cube(), "Solid1");
            ProductBuilder.Place(product, product.CreateRootAssembly(), part, "Cube", ProductBuilder.Translation(0, 0, 0));
            var view = (Selmevex.Core.Component.Cad.Implementation.Documents.CadNamedView)product.CreateNamedView("Cut", RenderMode.Shaded, 1, product.RootAssembly);
            // A clipping plane on the view makes publishing produce a section cap for the cube.
            view.AddClippingPlane(new Selmevex.Core.Framework.Utility.Math.Plane3d(new Selmevex.Core.Framework.Utility.Math.Vector3d(0, 0, 1), new Selmevex.Core.Framework.Utility.Math.Vector3d(0, 0, 1)));
            product.RebuildOccurrenceTree();
            const string templateKey = "Selmevex.Core.Component.Cad.Implementation.Formats.MBEWebFormat.TemplateFile";

            // An empty template option counts as no template, and the write still has to succeed.
            var published = Publish(document, new Dictionary<string, string> { [templateKey] = "" });

            var json = published.Components.SelectMany(c => c.Files.Values).Select(System.Text.Encoding.UTF8.GetString);
            // The cap text appears in a published component file, yet the view's
            // SectionCapGeometry is empty again once the write is over.
            Assert.Contains(json, text => text.Contains("Section cap of Cube"));
            Assert.Empty(view.SectionCapGeometry);

            var options = new Dictionary<string, string>
            {
                [templateKey] = files.Path("missing/viewer.html"),
                ["ServerBaseUrl"] = server.BaseUrl,
                ["ServerUsername"] = User,
                ["ServerPassword"] = Connection().EncryptedServerPassword,
            };
            // A template path that does not exist makes the write fail, and the caps are still
            // cleared after the failed write.
            Assert.False(new LicensedMBEWebFormat().WriteDocument(files.Path("model.html"), document, 9, out _, options).Success);
            Assert.Empty(view.SectionCapGeometry);
        }

        [Fact]
        public void FromTheStartPublishingStopsAtTheHtmlLicence()
        {
            string model = files.Text("model.step", "ISO-10303-21;");
            var output = new StringWriter();
            var console = Console.Out;
            // Main's report is captured from the console, and the real writer is restored in
            // finally so later output is not lost.
            Console.SetOut(output);
            int exitCode;
            try
            {
                exitCode = CoreWrapper.Program.Main(new[]
                {
                    model, "-f", "Selmevex Collaborate", "-o", files.Path("model.html"),
                    "ServerBaseUrl=" + server.BaseUrl, "ServerUsername=" + User, "ServerPassword=" + Connection().EncryptedServerPassword, "ContentName=Bracket",
                });
            }
            finally
            {
                Console.SetOut(console);
            }

            // Exit code 1 comes with both the STEP read and the HTML write failing for lack of a
            // licence. The content item named Bracket is still on the server, so the item was
            // created before the write failed.
            Assert.Equal(1, exitCode);
            Assert.Contains("read " + model + ": STEP: Failed: Required license to read STEP files could not be obtained.", output.ToString());
            Assert.Contains("write " + files.Path("model.html") + ": Selmevex Collaborate: Failed: Required license to write HTML files could not be obtained.", output.ToString());
            Assert.Contains(server.ContentItems.Values, c => c.Name == "Bracket");
        }

        [Fact]
        public void HtmlFormatLoadsOnlyWithItsEnvironmentVariable()
        {
            // The same factory instance lists different formats once the variable is set, so the
            // variable is read each time formats are listed. Clearing it in finally restores the
            // default for other tests.
            Assert.DoesNotContain(CoreToolkitFactory.Instance.GetFileFormats(), f => f is HtmlFormat);
            Environment.SetEnvironmentVariable("AK_HTML_EXPORT", "1");
            try
            {
                Assert.Contains(CoreToolkitFactory.Instance.GetFileFormats(), f => f is HtmlFormat);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AK_HTML_EXPORT", null);
            }
        }
    }
}
