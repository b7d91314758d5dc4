/*
 * Exercises the CAD import formats end to end: the factory picks a reader for a file, the plain
 * reader refuses without a licence, and a LicensedX subclass that only overrides ReadLicensed
 * reads the same file into a document from ProductBuilder. Each test writes its input through the
 * shared TestFiles fixture, whose Text call creates a file with the given content and returns its
 * path, while Path only returns a path. Other tests cover two imports landing in one product, how
 * .prt files split between NX and Creo, option checks before reading, and the message for a
 * missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class CadImportTests : IClassFixture<TestFiles>
    {
        /// <summary>
        /// xUnit shares one fixture instance among all tests in this class, and each test here
        /// writes under its own file names.
        /// </summary>
        private readonly TestFiles files;

        public CadImportTests(TestFiles files)
        {
            this.files = files;
        }

        // Read behind the licence check, as a licensed installation would.
        private class LicensedStep : StepFileFormat { public override bool ReadLicensed => true; }
        private class LicensedIges : IgesFileFormat { public override bool ReadLicensed => true; }
        private class LicensedVda : VdaFileFormat { public override bool ReadLicensed => true; }
        private class LicensedCatiaV4 : CatiaV4FileFormat { public override bool ReadLicensed => true; }
        private class LicensedCatiaV5 : CatiaV5FileFormat { public override bool ReadLicensed => true; }
        private class LicensedNx : UnigraphicsFileFormat { public override bool ReadLicensed => true; }
        private class LicensedCreo : ProEngineerFileFormat { public override bool ReadLicensed => true; }
        private class LicensedSolidWorks : SolidWorksFileFormat { public override bool ReadLicensed => true; }
        private class LicensedInventor : InventorFileFormat { public override bool ReadLicensed => true; }

        /// <summary>
        /// Takes the occurrence name attribute of each non-root occurrence in the product's
        /// enumeration order; the cast expects that attribute to hold a string.
        /// </summary>
        private static string[] OccurrenceNames(ICadDocument document)
        {
            return document.GetProduct().AllOccurrencesExceptRoot.Select(o => (string)o.GetAttributeValue(StandardAttributeIds.OccurrenceName)).ToArray();
        }

        [Theory]
        [InlineData("bracket.step", "STEP", typeof(LicensedStep))]
        [InlineData("bracket.igs", "IGES", typeof(LicensedIges))]
        [InlineData("bracket.vda", "VDA", typeof(LicensedVda))]
        [InlineData("bracket.model", "CATIA V4", typeof(LicensedCatiaV4))]
        [InlineData("bracket.CATPart", "CATIA", typeof(LicensedCatiaV5))]
        [InlineData("bracket.prt", "NX", typeof(LicensedNx))]
        [InlineData("bracket.sldprt", "SolidWorks", typeof(LicensedSolidWorks))]
        [InlineData("bracket.ipt", "Autodesk Inventor", typeof(LicensedInventor))]
        public void ACadFileNeedsItsLicenceAndBehindItBecomesAPartWhoseOccurrenceIsExported(string name, string popularName, Type licensed)
        {
            // Every case writes the same text, so the expected reader must follow from the
            // extension; for bracket.prt the text does not start with the Creo marker used further
            // down, which keeps it on the NX reader.
            string file = files.Text(name, "ISO-10303-21;");
            var document = ProductBuilder.NewDocument();
            var format = CoreToolkitFactory.Instance.GetImportFormat(file);

            // The factory hands back the unlicensed base class of the LicensedX type, so the read
            // below meets the licence check.
            Assert.Equal(licensed.BaseType, format.GetType());
            var refused = format.ReadDocument(file, document, 3);
            Assert.False(refused.Success);
            Assert.Equal("Required license to read " + popularName + " files could not be obtained.", refused.ErrorMessage);
            // The refusal leaves RootAssembly null, so nothing reached the document before the
            // check.
            Assert.Null(document.GetProduct().RootAssembly);
            Assert.True(((CadFileFormat)Activator.CreateInstance(licensed)).ReadDocument(file, document, 3).Success);

            // Single() also checks that exactly one occurrence sits below the root; the part is
            // named after the file without its extension and carries action id 3 as passed to
            // ReadDocument.
            var occurrence = (ICadComponentOccurrence)document.GetProduct().AllOccurrencesExceptRoot.Single();
            Assert.IsAssignableFrom<ICadPart>(occurrence.DagComponent);
            Assert.Equal("bracket", occurrence.DagComponent.Name);
            Assert.Equal(3, occurrence.ActionId);

            // The writer is chosen from the .csv name; row 0 of the output is the header, so row
            // 1, column 0 holds the imported occurrence's name.
            string csv = files.Path(name + ".csv");
            Assert.True(CoreToolkitFactory.Instance.GetExportFormat(csv).WriteDocument(csv, document, 4, out _).Success);
            Assert.Equal("bracket", File.ReadAllLines(csv)[1].Split(',')[0]);
        }

        [Fact]
        public void TwoImportsShareOneRootAssembly()
        {
            var document = ProductBuilder.NewDocument();
            // Both reads use action id 1 and neither result is checked; the expected order shows
            // the second import is added beside the first under one root instead of replacing it.
            new LicensedStep().ReadDocument(files.Text("first.step", "x"), document, 1);
            new LicensedIges().ReadDocument(files.Text("second.igs", "x"), document, 1);

            Assert.Equal(new[] { "first", "second" }, OccurrenceNames(document));
        }

        [Fact]
        public void CreoTakesThePrtFilesThatStartWithUgcAndReadsTheNewestVersion()
        {
            string nx = files.Text("shaft.prt", "NX part");
            // Two versioned Creo files share a base name; only the older one's path is used as the
            // starting point below.
            files.Text("housing.prt.3", "#UGC:2 PART");
            string newest = files.Text("housing.prt.12", "#UGC:2 PART");
            string older = files.Path("housing.prt.3");

            Assert.IsType<UnigraphicsFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(nx));
            // Content starting with "#UGC:" sends the file to the Creo reader even with a version
            // suffix, while other content keeps .prt on the NX reader.
            Assert.IsType<ProEngineerFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(older));
            // Starting from version 3 the newest found is version 12, so the suffixes are compared
            // as numbers: as text, ".3" would sort after ".12".
            Assert.Equal(newest, FormatHelpers.GetLatestProEVersion(older, new ProEngineerFileFormat().GetImportSupportedFileExtensions()));
            // When the given patterns don't match the file, the path comes back unchanged.
            Assert.Equal(nx, FormatHelpers.GetLatestProEVersion(nx, new[] { ".asm*" }));
        }

        [Fact]
        public void ACreoPartWithoutAVersionNumberReadsItself()
        {
            // With no numeric suffix there is no other version to pick, so the reader opens this
            // very file and names the part "gear".
            string bare = files.Text("gear.prt", "#UGC:2 PART");
            var document = ProductBuilder.NewDocument();

            Assert.IsType<ProEngineerFileFormat>(CoreToolkitFactory.Instance.GetImportFormat(bare));
            var result = new LicensedCreo().ReadDocument(bare, document, 1);

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new[] { "gear" }, OccurrenceNames(document));
        }

        [Fact]
        public void CatiaWithManualDetailAndNoChordHeightFailsBeforeReading()
        {
            string file = files.Text("cover.CATPart", "x");
            var document = ProductBuilder.NewDocument();
            var options = new Dictionary<string, string> { ["LevelOfDetail"] = "Custom", ["UseExactChordHeight"] = "true", ["MaxChordHeight"] = "0" };

            // This is the unlicensed factory reader, yet the error is about chord height and not
            // the licence, so the options are checked first and nothing reaches the document.
            var result = CoreToolkitFactory.Instance.GetImportFormat(file).ReadDocument(file, document, 1, options);

            Assert.False(result.Success);
            Assert.Equal("Max Chord Height cannot be 0", result.ErrorMessage);
            Assert.Null(document.GetProduct().RootAssembly);
            // The same dictionary with a positive height then passes on a licensed reader.
            options["MaxChordHeight"] = "0.5";
            Assert.True(new LicensedCatiaV5().ReadDocument(file, document, 1, options).Success);
        }

        [Fact]
        public void AMissingFileFailsWithTheLibrarysMessage()
        {
            // Path only names the file; nothing is written, so the read fails when opening it.
            string missing = files.Path("gone.step");

            var result = new LicensedStep().ReadDocument(missing, ProductBuilder.NewDocument(), 1);

            Assert.False(result.Success);
            // Only the prefix is asserted: the message starts with the format's class name and the
            // full quoted path.
            Assert.StartsWith("Cannot open STEPFileFormat file '" + missing + "'", result.ErrorMessage);
            // A .prt path with no file behind it gets the generic reader rather than the NX or
            // Creo one.
            Assert.IsType<GenericFileImportFormat>(CoreToolkitFactory.Instance.GetImportFormat(files.Path("gone.prt")));
        }
    }
}
