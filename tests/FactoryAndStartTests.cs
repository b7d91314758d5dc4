/*
 * Checks two things: how the handler factory orders the import handlers that match one extension,
 * and how the command-line entry point behaves. That entry point reads each file argument, prints
 * one line per read and returns a failing exit code when any read fails.
 */
using System;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Factory;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class FactoryAndStartTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public FactoryAndStartTests(TestFiles files)
        {
            this.files = files;
        }

        [Fact]
        public void TheWildcardHandlerComesAfterTheOnesThatNameTheExtension()
        {
            // Even with an upper-case extension, the image handler comes first and the catch-all
            // generic handler comes last.
            var formats = CoreToolkitFactory.Instance.GetImportFormats("scan.TIF");

            Assert.IsType<ImageImportFormat>(formats.First());
            Assert.IsType<GenericFileImportFormat>(formats.Last());
        }

        [Fact]
        public void TheStartPrintsALinePerActionAndFailsWhenOneFails()
        {
            string text = files.Text("start.txt", "x");
            string exe = files.Text("start.exe", "MZ");
            var output = new StringWriter();
            var console = Console.Out;
            // Main writes to Console.Out, so the test captures that writer and restores the
            // original in finally, even if Main throws.
            Console.SetOut(output);
            int exitCode;
            try
            {
                exitCode = CoreWrapper.Program.Main(new[] { text, exe, "GroupImages=true" });
            }
            finally
            {
                Console.SetOut(console);
            }

            // The generic handler rejects the .exe, and that single failed read is enough to make
            // the exit code 1.
            Assert.Equal(1, exitCode);
            Assert.Equal(new[]
            {
                "read " + text + ": Generic File Content: Success",
                "read " + exe + ": Generic File Content: Failed: File extension not supported.",
            }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
