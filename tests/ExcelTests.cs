/*
 * Tests the Excel format with workbooks built in code through NPOI, both .xlsx and .xls. Workbook
 * writes string rows into a named sheet and returns the saved path; Import reads a file with a
 * licence-free ExcelFormat subclass into a fresh document and looks the workspace table up by the
 * name it set. For export, a template workbook holds {{{ }}} expressions that the writer fills
 * from the frame, bolts and nut product built by ProductBuilder, and ReadSheet reads the result
 * back as displayed text for comparison.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Core.Tests
{
    public class ExcelTests : IClassFixture<TestFiles>
    {
        private readonly TestFiles files;

        public ExcelTests(TestFiles files)
        {
            this.files = files;
        }

        /// <summary>
        /// Reads behind the licence check, as a licensed installation would.
        /// </summary>
        private class LicensedExcelFormat : ExcelFormat
        {
            public override bool ReadLicensed => true;
        }

        /// <summary>
        /// A null entry creates no cell at all, while an empty string creates a cell holding ""; an
        /// empty row array still creates the row. The workbook's type decides the file format: XSSF
        /// for .xlsx, HSSF for .xls.
        /// </summary>
        private string Workbook(string name, IWorkbook workbook, string sheetName, params string[][] rows)
        {
            var sheet = workbook.CreateSheet(sheetName);
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    if (rows[r][c] != null)
                    {
                        row.CreateCell(c).SetCellValue(rows[r][c]);
                    }
                }
            }
            using (var stream = File.Create(files.Path(name)))
            {
                workbook.Write(stream, false);
            }
            return files.Path(name);
        }

        private static string[][] ReadSheet(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                // Only the first sheet and its first three columns are read; DataFormatter gives
                // the text Excel would show, such as "TRUE" for a boolean and "" for a missing
                // cell, and a missing row comes back as an empty array.
                var sheet = WorkbookFactory.Create(stream).GetSheetAt(0);
                var formatter = new DataFormatter();
                return Enumerable.Range(0, sheet.LastRowNum + 1)
                    .Select(r => sheet.GetRow(r) == null ? new string[0] : Enumerable.Range(0, 3).Select(c => formatter.FormatCellValue(sheet.GetRow(r).GetCell(c))).ToArray())
                    .ToArray();
            }
        }

        private (IOutputArgs Result, DataTable Table) Import(string file, Dictionary<string, string> options)
        {
            // options.Count is taken before AttributeName is added, so one file imported with
            // different option counts gets different tables: wide.xlsx gives "Sheet table
            // wide.xlsx0", then "Sheet table wide.xlsx1" with one option.
            string name = "Sheet table " + Path.GetFileName(file) + options.Count;
            options["AttributeName"] = name;
            var document = ProductBuilder.NewDocument();
            var result = new LicensedExcelFormat().ReadDocument(file, document, 3, options);
            return (result, ProductBuilder.WorkspaceTable(document, name));
        }

        [Fact]
        public void ExcelImportFromTheStartAsksForItsLicence()
        {
            // The content does not matter, as the factory's reader is refused before reading.
            string file = Workbook("closed.xlsx", new XSSFWorkbook(), "Sheet1", new[] { "Name" });
            var format = CoreToolkitFactory.Instance.GetImportFormat(file);

            var result = format.ReadDocument(file, ProductBuilder.NewDocument(), 1);

            Assert.IsType<ExcelFormat>(format);
            Assert.Equal("Required license to read Excel files could not be obtained.", result.ErrorMessage);
        }

        [Fact]
        public void AWorksheetBecomesAWorkspaceTable()
        {
            // The .xlsx has a title row to skip and a Nut row with no Qty cell, which comes back
            // as an empty value.
            string xlsx = Workbook("parts.xlsx", new XSSFWorkbook(), "Parts", new[] { "Exported" }, new[] { "Name", "Qty" }, new[] { "Bolt", "4" }, new[] { "Nut" });
            string xls = Workbook("parts.xls", new HSSFWorkbook(), "Sheet1", new[] { "Name", "Qty" }, new[] { "Washer", "8" });

            var (result, table) = Import(xlsx, new Dictionary<string, string> { ["Worksheet"] = "Parts", ["NumberOfRowsToSkip"] = "1" });
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new[] { "Name", "Qty" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "Bolt|4", "Nut|" }, table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));

            (result, table) = Import(xls, new Dictionary<string, string>());
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new object[] { "Washer", "8" }, table.Rows[0].ItemArray);
        }

        [Fact]
        public void EmptyColumnsOnTheRightStayOnlyWhenAsked()
        {
            var workbook = new XSSFWorkbook();
            // The header has two empty-string cells to the right of Name, and so does the data
            // row.
            string file = Workbook("wide.xlsx", workbook, "Sheet1", new[] { "Name", "", "" }, new[] { "Bolt", "", "" });

            // By default the empty trailing columns are dropped, leaving one; when kept, they take
            // numbered names by position.
            Assert.Single(Import(file, new Dictionary<string, string>()).Table.Columns);
            var preserved = Import(file, new Dictionary<string, string> { ["PreserveEmptyColumns"] = "true" }).Table;
            Assert.Equal(new[] { "Name", "Column2", "Column3" }, preserved.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        }

        [Fact]
        public void AMissingWorksheetReportsItsMessage()
        {
            string file = Workbook("other.xlsx", new XSSFWorkbook(), "Data", new[] { "Name" });

            // The workbook holds only a "Data" sheet.
            var (result, table) = Import(file, new Dictionary<string, string> { ["Worksheet"] = "Parts" });

            Assert.False(result.Success);
            Assert.Equal("Worksheet 'Parts' was not found in '" + file + "'.", result.ErrorMessage);
            Assert.Empty(table.Columns);
        }

        [Fact]
        public void TheTemplateExportWritesARowPerOccurrenceAndShiftsTheCellsBelow()
        {
            // Row 0 holds a single expression, evaluated once to TRUE; row 1 is the per-occurrence
            // row, whose second and third cells carry AUTOSIZE and GROUP=Occurrence after the
            // braces, words the expected values show are not written out; row 2 is empty and row 3
            // holds End.
            string template = Workbook("template.xlsx", new XSSFWorkbook(), "Parts",
                new[] { "Parts of", "{{{ 1 + 1 > 1 }}}" },
                new[] { "{{{ Occurrence.Name }}}", "{{{ Occurrence.Name + \" #\" + RecordNumber }}} AUTOSIZE", "{{{ RecordCount }}} GROUP=Occurrence" },
                new string[0],
                new[] { "End" });
            var document = ProductBuilder.FrameWithBoltsAndNut();
            string output = files.Path("parts-out.xlsx");

            var format = CoreToolkitFactory.Instance.GetExportFormat(output);
            var result = format.WriteDocument(output, document, 5, out _, new Dictionary<string, string> { ["TemplateFile"] = template });

            Assert.True(result.Success, result.ErrorMessage);
            var rows = ReadSheet(output);
            Assert.Equal(new[] { "Parts of", "TRUE", "" }, rows[0]);
            // RecordNumber counts from 1 in export order, and RecordCount is the total of four
            // occurrences.
            Assert.Equal(new[] { "Frame", "Frame #1", "4" }, rows[1]);
            Assert.Equal(new[] { "Bolt", "Bolt #2", "4" }, rows[2]);
            Assert.Equal(new[] { "Nut, M8", "Nut, M8 #4", "4" }, rows[4]);
            // The one template row became four, so the rows below move down by three: the empty
            // row to index 5 and End from 3 to 6.
            Assert.Equal("End", rows[6][0]);
        }

        [Fact]
        public void TheQueryLimitsTheRowsAndABrokenExpressionNamesItsCell()
        {
            var document = ProductBuilder.FrameWithBoltsAndNut();
            document.GetProduct().Queries.Add(new QueryInfo("Bolts", "Occurrence.Name == 'Bolt'"));
            string template = Workbook("query.xlsx", new XSSFWorkbook(), "Parts", new[] { "{{{ Occurrence.Name }}}" });
            string output = files.Path("query-out.xlsx");

            // ExcelFormat is built directly, as writing needs no licence override; Query names the
            // query added above.
            var result = new ExcelFormat().WriteDocument(output, document, 5, out _, new Dictionary<string, string> { ["TemplateFile"] = template, ["Query"] = "Bolts" });
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(new[] { "Bolt", "Bolt" }, ReadSheet(output).Select(r => r[0]));

            // Row 0 is empty and row 1 has no cell in its first column, so the broken expression
            // sits in the second cell of the second row.
            string broken = Workbook("broken.xlsx", new XSSFWorkbook(), "Parts", new string[0], new[] { null, "{{{ Occurrence.Name == }}}" });
            result = new ExcelFormat().WriteDocument(output, document, 5, out _, new Dictionary<string, string> { ["TemplateFile"] = broken });
            Assert.False(result.Success);
            // The message counts rows and columns from 1 and quotes the expression without its
            // braces.
            Assert.StartsWith("Error parsing expression in worksheet 'Parts', row 2, column 2:\nUnexpected end of expression:\nOccurrence.Name ==\n", result.ErrorMessage);
        }
    }
}
