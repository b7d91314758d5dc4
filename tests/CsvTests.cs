/*
 * Tests the CSV format in both directions. Import writes text through the TestFiles fixture, reads
 * it with a licence-free subclass into a fresh document, then fetches the resulting workspace
 * table by the name it passed in the options. Export writes the frame, bolts and nut product from
 * ProductBuilder through the factory's CSV writer and parses each line back with the library's own
 * CSV reader. The cases cover the licence refusal, delimiter, skipped rows, quoting and formula
 * markup on import, row errors, and the query, difference-tracking and restructure-by-layer export
 * options.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class CsvTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public CsvTests(TestFiles files)
        {
            this.files = files;
        }

        /// <summary>
        /// Reads behind the licence check, as a licensed installation would.
        /// </summary>
        private class LicensedCsvFileFormat : CsvFileFormat
        {
            public override bool ReadLicensed => true;
        }

        /// <summary>
        /// Gives each call a GUID-based table name, written into the caller's options under
        /// CSV.AttributeName, so the passed dictionary is changed and tables from different calls
        /// never meet. The table is looked up even when the read fails, which the malformed-file
        /// theory relies on.
        /// </summary>
        private (IOutputArgs Result, DataTable Table) Import(string content, Dictionary<string, string> options)
        {
            string name = "Table " + Guid.NewGuid().ToString("N");
            options["CSV.AttributeName"] = name;
            var document = ProductBuilder.NewDocument();
            var result = new LicensedCsvFileFormat().ReadDocument(files.Text(name + ".csv", content), document, 7, options);
            return (result, ProductBuilder.WorkspaceTable(document, name));
        }

        /// <summary>
        /// Options may be null, as the plain export test passes. Returns null when the write fails,
        /// so callers read rows only after checking the result; otherwise element 0 is the header
        /// line.
        /// </summary>
        private static List<string[]> Export(ICadDocument document, Dictionary<string, string> options, out IOutputArgs result, string fileName)
        {
            var format = CoreToolkitFactory.Instance.GetExportFormat(fileName);
            Assert.IsType<CsvFileFormat>(format);
            result = format.WriteDocument(fileName, document, 9, out _, options);
            return result.Success ? File.ReadAllLines(fileName).Select(SplitCsvLine).ToList() : null;
        }

        private static string[] SplitCsvLine(string line)
        {
            // Parsing each line with the same CSV reader turns a quoted field such as "Nut, M8"
            // back into one value; the cast needs every value of row 0 to be a string.
            var table = Csv.ReadCsvFile(WriteTemp(line), ',', false, 0, false, out _);
            return table.Rows[0].ItemArray.Cast<string>().ToArray();
        }

        private static string WriteTemp(string line)
        {
            // GetTempFileName creates an empty, uniquely named file, which the next line
            // overwrites.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, line);
            return path;
        }

        [Fact]
        public void CsvImportFromTheStartAsksForItsLicence()
        {
            var format = CoreToolkitFactory.Instance.GetImportFormat("parts.csv");
            Assert.IsType<CsvFileFormat>(format);

            // A CadDocument made directly is enough here, as the refusal comes before anything is
            // read.
            var result = format.ReadDocument(files.Text("parts.csv", "a,b\n1,2\n"), new Component.Cad.Implementation.Documents.CadDocument(), 1);

            Assert.False(result.Success);
            Assert.Equal("Required license to read CSV files could not be obtained.", result.ErrorMessage);
        }

        [Fact]
        public void CsvImportBehindTheLicenceMakesAWorkspaceTable()
        {
            // Traced: "exported by X" is skipped, the next line gives three column names, Bolt's
            // quoted third value keeps its semicolon with each doubled quote turned into one, and
            // Nut's ="8" loses its formula markup to become 8 while its empty last value stays an
            // empty string.
            var (result, table) = Import("exported by X\nName;Qty;Note\nBolt;4;\"a; \"\"b\"\"\"\nNut;=\"8\";\n", new Dictionary<string, string>
            {
                ["CSV.Delimiter"] = "Semicolon",
                ["CSV.NumberOfRowsToSkip"] = "1",
                ["CSV.RemoveExcelFormulaMarkup"] = "true",
            });

            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new[] { "Name", "Qty", "Note" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "Bolt", "4", "a; \"b\"" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "Nut", "8", "" }, table.Rows[1].ItemArray);
        }

        [Fact]
        public void WithoutAHeaderRowTheColumnsAreNumberedAndFormulaMarkupStays()
        {
            // Without a header both lines are data: the first has two values, giving two numbered
            // columns, and the one-value line is padded with an empty string; markup removal was
            // not asked for, so ="2" stays as written.
            var (result, table) = Import("1,=\"2\"\n3\n", new Dictionary<string, string> { ["CSV.FirstRowContainsColumnNames"] = "false" });

            Assert.True(result.Success);
            Assert.Equal(new[] { "Column1", "Column2" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new object[] { "1", "=\"2\"" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { "3", "" }, table.Rows[1].ItemArray);
        }

        [Theory]
        [InlineData("a,b\n1,2\n3,\"open\n", "Line 3: a quoted value is not closed.")]
        [InlineData("a,b\n1,2\n3,4,5\n", "Line 3: 3 values, but the table has 2 columns.")]
        public void AMalformedFileReportsItsErrorAndKeepsTheRowsBeforeIt(string content, string error)
        {
            var (result, table) = Import(content, new Dictionary<string, string>());

            Assert.False(result.Success);
            Assert.Equal(error, result.ErrorMessage);
            Assert.Equal(new object[] { "1", "2" }, table.Rows.Cast<DataRow>().Single().ItemArray);
        }

        [Fact]
        public void CsvExportWritesAHeaderAndOneSortedRowPerOccurrence()
        {
            var rows = Export(ProductBuilder.FrameWithBoltsAndNut(), null, out var result, files.Path("all.csv"));

            Assert.True(result.Success, result.ErrorMessage);
            var header = rows[0];
            Assert.Equal("Occurrence.Name", header[0]);
            // Only column 0 is fixed in the header, so the other columns are found by name.
            int instanceName = Array.IndexOf(header, "Instance.Name"), component = Array.IndexOf(header, "Component.Name"), layer = Array.IndexOf(header, "Component.Layer");
            Assert.Equal(new[] { "Frame", "Bolt", "Bolt", "Nut, M8" }, rows.Skip(1).Select(r => r[0]));
            Assert.Equal(new[] { "Frame", "Bolt", "Bolt", "Nut, M8" }, rows.Skip(1).Select(r => r[instanceName]));
            Assert.Equal(new[] { "FrameAssembly", "BoltPart", "BoltPart", "NutPart" }, rows.Skip(1).Select(r => r[component]));
            // Frame has no layer and gets an empty cell.
            Assert.Equal(new[] { "", "Steel", "Steel", "Brass" }, rows.Skip(1).Select(r => r[layer]));
            // The name containing a comma is written quoted in the file, which SplitCsvLine then
            // undoes.
            Assert.Contains("\"Nut, M8\"", File.ReadAllText(files.Path("all.csv")));
        }

        [Fact]
        public void AQueryKeepsOnlyTheMatchingOccurrencesAndAnUnknownOneFails()
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();
            // The expression mixes double- and single-quoted strings; it keeps the two bolts,
            // whose layer is Steel.
            document.GetProduct().Queries.Add(new QueryInfo("Bolts", "Occurrence.Name == \"Bolt\" && Component.Layer != 'Brass'"));

            var rows = Export(document, new Dictionary<string, string> { ["Selmevex.Core.CadAdapter.Export.Csv.Query"] = "Bolts" }, out var result, files.Path("bolts.csv"));
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new[] { "Bolt", "Bolt" }, rows.Skip(1).Select(r => r[0]));

            string unknown = files.Path("unknown.csv");
            Export(document, new Dictionary<string, string> { ["Selmevex.Core.CadAdapter.Export.Csv.Query"] = "Screws" }, out result, unknown);
            Assert.False(result.Success);
            // The message starts with the output path, a colon and two spaces.
            Assert.Equal(unknown + ":  Query 'Screws' not found.", result.ErrorMessage);
        }

        [Fact]
        public void DifferenceTrackingAddsTrailTransformAndPathColumns()
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();

            var rows = Export(document, new Dictionary<string, string> { ["Selmevex.Core.CadAdapter.Export.Csv.DifferenceTracking"] = "true" }, out var result, files.Path("diff.csv"));

            Assert.True(result.Success, result.ErrorMessage);
            // Tracking puts three columns before Occurrence.Name, which moves the name to index 3.
            Assert.Equal(new[] { "Occurrence.SourceCadIdTrail", "Occurrence.GlobalTransform", "Occurrence.Path", "Occurrence.Name" }, rows[0].Take(4));
            // The header row also passes through the filter, but its index 3 holds
            // "Occurrence.Name", so only bolt rows remain; they are ordered by transform text and
            // the last is taken as the second bolt.
            var secondBolt = rows.Where(r => r[3] == "Bolt").OrderBy(r => r[1]).Last();
            // Compared as text: sixteen values joined by single spaces.
            Assert.Equal("1 0 0 0 0 1 0 0 0 0 1 0 20 5 0 1", secondBolt[1]);
            Assert.Equal("/My Assembly/FrameAssembly/BoltPart", secondBolt[2]);
            // The bolt's trail has two segments when split on '/'.
            Assert.Equal(2, secondBolt[0].Split('/').Length);
        }

        [Fact]
        public void RestructureByLayerExportsOneAssemblyPerLayer()
        {
            var rows = Export(ProductBuilder.FrameWithBoltsAndNut(), new Dictionary<string, string> { ["Selmevex.Core.CadAdapter.Export.Csv.RestructureByLayer"] = "true" }, out var result, files.Path("layers.csv"));

            Assert.True(result.Success, result.ErrorMessage);
            int component = Array.IndexOf(rows[0], "Component.Name");
            // Each layer becomes an assembly named after it that holds its occurrences: Steel
            // holds both bolts, Brass the nut, and Frame, which has no layer, does not appear.
            Assert.Equal(new[] { "Steel/Steel", "Bolt/BoltPart", "Bolt/BoltPart", "Brass/Brass", "Nut, M8/NutPart" }, rows.Skip(1).Select(r => r[0] + "/" + r[component]));
        }
    }
}
