/*
 * Turns a worksheet into a DataTable of display strings, and writes buffered values back into
 * template worksheets through NPOI. GetDataTable opens the file with OpenWorkbook, formats every
 * cell as text and trims empty right-hand columns before it builds the table. To fill a template,
 * callers take sheets from GetWorksheets and find placeholders through TextCells. They then pass
 * values to a DataBuffer, whose Flush shifts existing cells down to make room and writes the group
 * in one go. Positions in the public types are 1-based and become NPOI's 0-based indexes only
 * where a cell is read or written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Primitives;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// Reads worksheets into tables and fills template worksheets (.xls, .xlsx, .xlsm). Rows and
    /// columns are numbered from 1.
    /// </summary>
    public static class ExcelClientHelpers
    {
        /// <summary>
        /// Reads a worksheet into a table of text columns: the skipped rows first, then, where
        /// asked, the row of column names (else Column1, Column2, ...). Columns on the right that
        /// are empty in every row are dropped unless preserveEmptyColumns. A worksheet that is
        /// not there gives an empty table and a message.
        /// </summary>
        public static DataTable GetDataTable(string fileName, uint numberOfRowsToSkip, bool firstRowContainsColumnNames, string worksheetName,
                                             bool preserveEmptyColumns, out string message)
        {
            message = null;
            var table = new DataTable(worksheetName);
            var sheet = OpenWorkbook(fileName).GetSheet(worksheetName);
            if (sheet == null)
            {
                message = $"Worksheet '{worksheetName}' was not found in '{fileName}'.";
                return table;
            }

            var formatter = new DataFormatter(CultureInfo.InvariantCulture);
            // Row indexes here are 0-based and start at the skip count. With LastRowNum 9 and 2
            // rows skipped, rows 2 to 9 are read; a skip past the end gives no rows instead of a
            // negative count. Missing rows become empty arrays. LastCellNum, which is one past the
            // last cell or negative for a row with no cells, sets each row's width.
            var rows = Enumerable.Range((int)numberOfRowsToSkip, System.Math.Max(0, sheet.LastRowNum + 1 - (int)numberOfRowsToSkip))
                .Select(i => sheet.GetRow(i))
                .Select(row => row == null ? new string[0]
                    : Enumerable.Range(0, System.Math.Max(0, (int)row.LastCellNum)).Select(c => row.GetCell(c) == null ? "" : formatter.FormatCellValue(row.GetCell(c))).ToArray())
                .ToList();
            // Rows may differ in length, so the widest row sets the column count.
            int columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Length);
            if (!preserveEmptyColumns)
            {
                // The header row takes part in this test too: with widths 3 and 5, where both rows
                // are blank in columns 4 and 5, the count falls to 3.
                while (columnCount > 0 && rows.All(r => r.Length < columnCount || r[columnCount - 1].Length == 0))
                {
                    columnCount--;
                }
            }

            // Names come from the first row read, after the skipped ones; columns beyond its width
            // get an empty name.
            var names = firstRowContainsColumnNames && rows.Count > 0 ? rows[0] : new string[0];
            for (int c = 0; c < columnCount; c++)
            {
                Csv.AddTextColumn(table, c < names.Length ? names[c] : "");
            }
            foreach (var row in rows.Skip(firstRowContainsColumnNames ? 1 : 0))
            {
                // Shorter rows are padded with empty strings so that every row has columnCount
                // cells.
                table.Rows.Add(Enumerable.Range(0, columnCount).Select(c => c < row.Length ? row[c] : "").ToArray<object>());
            }
            return table;
        }

        public static IWorkbook OpenWorkbook(string fileName)
        {
            // The file stream is closed once the workbook has been created from it.
            using (var stream = File.OpenRead(fileName))
            {
                return WorkbookFactory.Create(stream);
            }
        }

        public static void SaveWorkbook(IWorkbook workbook, string fileName)
        {
            // File.Create replaces any existing file of that name.
            using (var stream = File.Create(fileName))
            {
                workbook.Write(stream, false);
            }
        }

        public static IEnumerable<WorksheetWrapper> GetWorksheets(IWorkbook workbook)
        {
            // This is deferred, so each enumeration builds new wrappers, in the workbook's sheet
            // order.
            return Enumerable.Range(0, workbook.NumberOfSheets).Select(i => new WorksheetWrapper(workbook.GetSheetAt(i)));
        }

        public class WorksheetWrapper
        {
            public WorksheetWrapper(ISheet sheet)
            {
                Sheet = sheet;
            }

            public ISheet Sheet { get; }

            public string Name => Sheet.SheetName;

            /// <summary>
            /// The cells that hold text, with their row and column.
            /// </summary>
            public IEnumerable<(int Row, int Column, string Value)> TextCells =>
                Enumerable.Range(0, Sheet.LastRowNum + 1).Select(Sheet.GetRow).Where(r => r != null)
                    .SelectMany(r => r.Cells.Where(c => c.CellType == CellType.String).Select(c => (r.RowNum + 1, c.ColumnIndex + 1, c.StringCellValue)))
                    .ToList();
        }

        public class RowColumn
        {
            public RowColumn(int row, int column)
            {
                Row = row;
                Column = column;
            }

            /// <summary>
            /// Row is the only position that changes, through MoveDown; both values are 1-based.
            /// </summary>
            public int Row { get; private set; }

            public int Column { get; }

            public void MoveDown() => Row++;
        }

        /// <summary>
        /// A templated cell: where it stands and what it holds.
        /// </summary>
        public class CellWrapper : RowColumn
        {
            public CellWrapper(int row, int column, string value, bool autosizeColumnOption, DynamicObjectTypeId forcedGrouping, string itemsCollectionValue)
                : base(row, column)
            {
                Value = value;
                AutosizeColumnOption = autosizeColumnOption;
                ForcedGrouping = forcedGrouping;
                ItemsCollectionValue = itemsCollectionValue;
            }

            public string Value { get; }

            public bool AutosizeColumnOption { get; }

            public DynamicObjectTypeId ForcedGrouping { get; }

            public string ItemsCollectionValue { get; }
        }

        /// <summary>
        /// The values of one template group, written to the worksheet at once. The group's rows
        /// below its first take the place of the cells beneath it, which move down in the
        /// group's columns.
        /// </summary>
        public class DataBuffer
        {
            /// <summary>
            /// Keyed by 1-based row and column; buffering the same cell again replaces the earlier
            /// value.
            /// </summary>
            private readonly Dictionary<(int Row, int Column), object> values = new Dictionary<(int Row, int Column), object>();
            /// <summary>
            /// Holds 1-based column numbers; a false option never removes a column that an earlier
            /// call added.
            /// </summary>
            private readonly HashSet<int> autosizeColumns = new HashSet<int>();

            public void SetColumnOptions(int column, bool autosize)
            {
                if (autosize)
                {
                    autosizeColumns.Add(column);
                }
            }

            public void Buffer(int row, int column, object value) => values[(row, column)] = value;

            public void Flush(WorksheetWrapper worksheet)
            {
                if (values.Count > 0)
                {
                    // With values in rows 5 to 7, firstRow is 5 and added is 2, so existing cells
                    // below row 5 move down two rows before the group is written.
                    int firstRow = values.Keys.Min(k => k.Row);
                    int added = values.Keys.Max(k => k.Row) - firstRow;
                    var columns = values.Keys.Select(k => k.Column).Distinct().ToList();
                    if (added > 0)
                    {
                        // The shift covers every column from the leftmost to the rightmost
                        // buffered one, including columns between them that hold no value.
                        ShiftDown(worksheet.Sheet, firstRow, added, columns.Min(), columns.Max());
                    }
                    foreach (var entry in values)
                    {
                        Write(worksheet.Sheet, entry.Key.Row, entry.Key.Column, entry.Value);
                    }
                }
                // Autosizing runs even when no values were buffered, and it comes after the writes
                // so the new content is measured.
                foreach (int column in autosizeColumns)
                {
                    worksheet.Sheet.AutoSizeColumn(column - 1);
                }
                // Clearing lets the same buffer collect the next group.
                values.Clear();
                autosizeColumns.Clear();
            }

            private static void ShiftDown(ISheet sheet, int firstRow, int count, int firstColumn, int lastColumn)
            {
                // Works from the bottom row upward so that each cell is moved before anything
                // lands in its place; the cells of firstRow itself stay put. Rows and columns are
                // 1-based here and reduced by one for NPOI.
                for (int row = sheet.LastRowNum + 1; row > firstRow; row--)
                {
                    for (int column = firstColumn; column <= lastColumn; column++)
                    {
                        var source = sheet.GetRow(row - 1)?.GetCell(column - 1);
                        if (source == null)
                        {
                            continue;
                        }
                        var target = (sheet.GetRow(row - 1 + count) ?? sheet.CreateRow(row - 1 + count)).CreateCell(column - 1);
                        // The style always goes along; numeric, boolean, formula and text values
                        // are copied, and the source cell is then removed so its old place is
                        // free.
                        target.CellStyle = source.CellStyle;
                        switch (source.CellType)
                        {
                            case CellType.Numeric:
                                target.SetCellValue(source.NumericCellValue);
                                break;
                            case CellType.Boolean:
                                target.SetCellValue(source.BooleanCellValue);
                                break;
                            case CellType.Formula:
                                target.SetCellFormula(source.CellFormula);
                                break;
                            case CellType.String:
                                target.SetCellValue(source.StringCellValue);
                                break;
                        }
                        source.Row.RemoveCell(source);
                    }
                }
            }

            private static void Write(ISheet sheet, int row, int column, object value)
            {
                // Fetches the cell, creating the row and a blank cell where none exists.
                var cell = (sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1)).GetCell(column - 1, MissingCellPolicy.CREATE_NULL_AS_BLANK);
                switch (value)
                {
                    case null:
                        cell.SetBlank();
                        break;
                    // bool and string are matched before the IConvertible case, where a bool would
                    // become 1 or 0 and text would be parsed as a number.
                    case bool flag:
                        cell.SetCellValue(flag);
                        break;
                    case string text:
                        cell.SetCellValue(text);
                        break;
                    // The cell shows the link's text, while a URL hyperlink carries its Link as
                    // the address.
                    case Hyperlink link:
                        cell.SetCellValue(link.Text);
                        var hyperlink = sheet.Workbook.GetCreationHelper().CreateHyperlink(HyperlinkType.Url);
                        hyperlink.Address = link.Link;
                        cell.Hyperlink = hyperlink;
                        break;
                    default:
                        // char goes to the text branch because converting a char to double throws;
                        // other convertible values are stored as numbers using the invariant
                        // culture.
                        if (value is IConvertible number && !(value is char))
                        {
                            cell.SetCellValue(number.ToDouble(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Remaining values are stored as their invariant-culture text.
                            cell.SetCellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                        break;
                }
            }
        }
    }
}
