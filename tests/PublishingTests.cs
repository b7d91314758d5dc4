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
        private const string User = "publisher";
        private const string Password = "s3cret";
        private readonly TestFiles files;
        private readonly CollaborateServer server;

        public PublishingTests(TestFiles files)
        {
            this.files = files;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new CollaborateServer(port, User, Password);
            server.Templates.Add(new CollaborateServer.Template { Id = "t1", Name = "Assembly sheet" });
            server.Start();
        }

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

        [Fact]
        public void TheTemplateListComesFromTheServerAndFailuresCarryItsMessage()
        {
            var services = new MBEWebFormat.MBEWebServices();

            IOutputArgs result = new CoreOutputArgs { Success = true };
            var templates = services.GetListOfTemplates(Connection(), result).ToList();
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal("t1 Assembly sheet", string.Join(";", templates.Select(t => t.TemplateId + " " + t.Name)));

            result = new CoreOutputArgs { Success = true };
            Assert.Empty(services.GetListOfTemplates(Connection("wrong"), result));
            Assert.False(result.Success);
            Assert.Equal($"The Collaborate server at {server.BaseUrl} answered 401: Invalid user name or password.", result.ErrorMessage);

            var unreachable = Connection();
            unreachable.ServerBaseUrl = "http://127.0.0.1:1/";
            result = new CoreOutputArgs { Success = true };
            services.GetListOfTemplates(unreachable, result);
            Assert.False(result.Success);
            Assert.StartsWith("The Collaborate server at http://127.0.0.1:1/ could not be reached: ", result.ErrorMessage);
        }

        [Fact]
        public void BehindTheLicenceThePackageIsPublishedComponentByComponent()
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();
            var product = document.GetProduct();
            ((Selmevex.Core.Component.Cad.Implementation.Documents.CadPart)((ICadPartOccurrence)product.AllOccurrencesExceptRoot.OfType<ICadPartOccurrence>().First()).ReferencedPart)
                .AddNamedBodyWithoutFacePidOffsets(ProductBuilder.Cube(), "Solid1");
            product.CreateNamedView("Front", RenderMode.Shaded, 1, product.RootAssembly);
            product.CreateNamedView("Top", RenderMode.Shaded, 1, product.RootAssembly);
            product.RebuildOccurrenceTree();
            string image = files.Image("sheet.png", 40, 20, ImageFormat.Png);
            Assert.True(CoreToolkitFactory.Instance.GetImportFormat(image).ReadDocument(image, document, 2).Success);
            string manual = files.Text("manual.txt", "read me");
            Assert.True(CoreToolkitFactory.Instance.GetImportFormat(manual).ReadDocument(manual, document, 3).Success);
            string templateDirectory = Path.Combine(files.Directory, "template");
            Directory.CreateDirectory(Path.Combine(templateDirectory, "scripts"));
            File.WriteAllText(Path.Combine(templateDirectory, "viewer.html"), "<html>viewer</html>");
            File.WriteAllText(Path.Combine(templateDirectory, "scripts", "viewer.js"), "// viewer");
            string attachment = files.Text("datasheet.txt", "attached");
            string work = Path.Combine(files.Directory, "work");
            Directory.CreateDirectory(work);

            var preferences = Connection();
            var services = new MBEWebFormat.MBEWebServices();
            IOutputArgs result = new CoreOutputArgs { Success = true };
            var contentItem = services.GetOrCreateContentItem(preferences, "model", result);
            var html = new LicensedHtmlFormat { Services = services, ContentItem = contentItem, Preferences = preferences };
            result = html.WriteDocument(Path.Combine(work, "model.html"), document, 9, out _, new Dictionary<string, string>
            {
                ["Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.TemplateFile"] = Path.Combine(templateDirectory, "viewer.html"),
                ["Selmevex.Core.Component.Cad.Implementation.Formats.HtmlFormat.Attachments"] = attachment,
            });
            Assert.True(result.Success, result.ErrorMessage);
            services.UploadComponents(preferences, contentItem, work, result);
            Assert.True(result.Success, result.ErrorMessage);

            var published = server.ContentItems[contentItem.Id];
            Assert.Equal("model", published.Name);
            string Files(string name) => string.Join(",", published.Components.Single(c => c.Name == name).Files.Keys.OrderBy(k => k));
            Assert.Equal("selmevex_workspace_attributes.json", Files("selmevex_workspace_attributes"));
            Assert.Contains("gltf/scene.gltf", Files("My Assembly"));
            Assert.Contains("published_data.json", Files("My Assembly"));
            Assert.Contains("published_data.json", Files("sheet"));
            Assert.Contains("primaryFiles/manual.txt", Files("manual.txt"));
            Assert.Contains("primaryFiles/datasheet.txt", Files("datasheet.txt"));
            Assert.Equal("<html>viewer</html>", File.ReadAllText(Path.Combine(work, "model.html")));
            Assert.True(File.Exists(Path.Combine(work, "scripts", "viewer.js")));
            Assert.Single(Directory.GetFiles(work, "content_thumbnail.*"));
        }

        [Fact]
        public void FromTheStartPublishingStopsAtTheHtmlLicence()
        {
            string model = files.Text("model.step", "ISO-10303-21;");
            var output = new StringWriter();
            var console = Console.Out;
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

            Assert.Equal(1, exitCode);
            Assert.Contains("read " + model + ": STEP: Failed: Required license to read STEP files could not be obtained.", output.ToString());
            Assert.Contains("write " + files.Path("model.html") + ": Selmevex Collaborate: Failed: Required license to write HTML files could not be obtained.", output.ToString());
            Assert.Contains(server.ContentItems.Values, c => c.Name == "Bracket");
        }

        [Fact]
        public void HtmlFormatLoadsOnlyWithItsEnvironmentVariable()
        {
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
