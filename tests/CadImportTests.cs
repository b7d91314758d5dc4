using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class CadImportTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public CadImportTests(TestFiles files)
        {
            this.files = files;
        }

        private static string[] OccurrenceNames(ICadDocument document)
        {
            return document.GetProduct().AllOccurrencesExceptRoot.Select(o => (string)o.GetAttributeValue(StandardAttributeIds.OccurrenceName)).ToArray();
        }

        [Theory]
        [InlineData("bracket.step", "STEP")]
        [InlineData("bracket.igs", "IGES")]
        [InlineData("bracket.vda", "VDA")]
        [InlineData("bracket.model", "CATIA V4")]
        [InlineData("bracket.CATPart", "CATIA")]
        [InlineData("bracket.prt", "NX")]
        [InlineData("bracket.sldprt", "SolidWorks")]
        [InlineData("bracket.ipt", "Autodesk Inventor")]
        public void ACadFileBecomesAPartUnderTheRootAndItsOccurrenceIsExported(string name, string popularName)
        {
            string file = files.Text(name, "ISO-10303-21;");
            var document = ProductBuilder.NewDocument();
            var format = CoreToolkitFactory.Instance.GetImportFormat(file);

            Assert.Equal(popularName, format.GetPopularName());
            Assert.True(format.ReadDocument(file, document, 3).Success);

            var occurrence = (ICadComponentOccurrence)document.GetProduct().AllOccurrencesExceptRoot.Single();
            Assert.IsAssignableFrom<ICadPart>(occurrence.DagComponent);
            Assert.Equal("bracket", occurrence.DagComponent.Name);
            Assert.Equal(3, occurrence.ActionId);

            string csv = files.Path(name + ".csv");
            Assert.True(CoreToolkitFactory.Instance.GetExportFormat(csv).WriteDocument(csv, document, 4, out _).Success);
            Assert.Equal("bracket", File.ReadAllLines(csv)[1].Split(',')[0]);
        }

        [Fact]
        public void TwoImportsShareOneRootAssembly()
        {
            var document = ProductBuilder.NewDocument();
            foreach (string name in new[] { "first.step", "second.igs" })
            {
                string file = files.Text(name, "x");
                CoreToolkitFactory.Instance.GetImportFormat(file).ReadDocument(file, document, 1);
            }

            Assert.Equal(new[] { "first", "second" }, OccurrenceNames(document));
        }

        [Fact]
        public void CreoTakesThePrtFilesThatStartWithUgcAndReadsTheNewestVersion()
        {
            string nx = files.Text("shaft.prt", "NX part");
            files.Text("housing.prt.2", "#UGC:2 PART");
            string newest = files.Text("housing.prt.3", "#UGC:2 PART");
            string older = files.Path("housing.prt.2");

            Assert.IsType<UnigraphicsFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(nx));
            Assert.IsType<ProEngineerFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(older));
            Assert.Equal(newest, FormatHelpers.GetLatestProEVersion(older, new ProEngineerFileFormat().GetImportSupportedFileExtensions()));
            Assert.Equal(nx, FormatHelpers.GetLatestProEVersion(nx, new[] { ".asm*" }));
        }

        [Fact]
        public void CatiaWithManualDetailAndNoChordHeightFailsBeforeReading()
        {
            string file = files.Text("cover.CATPart", "x");
            var document = ProductBuilder.NewDocument();
            var options = new Dictionary<string, string> { ["LevelOfDetail"] = "Custom", ["UseExactChordHeight"] = "true", ["MaxChordHeight"] = "0" };

            var result = CoreToolkitFactory.Instance.GetImportFormat(file).ReadDocument(file, document, 1, options);

            Assert.False(result.Success);
            Assert.Equal("Max Chord Height cannot be 0", result.ErrorMessage);
            Assert.Null(document.GetProduct().RootAssembly);
            options["MaxChordHeight"] = "0.5";
            Assert.True(CoreToolkitFactory.Instance.GetImportFormat(file).ReadDocument(file, document, 1, options).Success);
        }

        [Fact]
        public void AMissingFileFailsWithTheLibrarysMessage()
        {
            string missing = files.Path("gone.step");

            var result = CoreToolkitFactory.Instance.GetImportFormat(missing).ReadDocument(missing, ProductBuilder.NewDocument(), 1);

            Assert.False(result.Success);
            Assert.StartsWith("Cannot open STEPFileFormat file '" + missing + "'", result.ErrorMessage);
            Assert.IsType<GenericFileImportFormat>(CoreToolkitFactory.Instance.GetImportFormat(files.Path("gone.prt")));
        }
    }
}
