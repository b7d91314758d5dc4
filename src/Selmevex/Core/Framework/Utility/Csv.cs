using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Selmevex.Core.Framework.Utility
{
    public static class Csv
    {
        /// <summary>
        /// Reads a CSV file into a table of text columns. A value that starts with a quote may hold
        /// delimiters, line breaks and doubled quotes; elsewhere a quote is plain text. The
        /// skipped lines come first, then, where asked, the line of column names (else the
        /// columns are Column1, Column2, ...). With
        /// removeExcelFormulaMarkup a value ="data" becomes data. A malformed line ends the read:
        /// the rows before it are kept and error tells what is wrong.
        /// </summary>
        public static DataTable ReadCsvFile(string fileName, char delimiter, bool firstRowContainsColumnNames, int numberOfRowsToSkip,
                                            bool removeExcelFormulaMarkup, out string error)
        {
            error = null;
            var table = new DataTable(Path.GetFileNameWithoutExtension(fileName));
            string text = File.ReadAllText(fileName);
            int position = 0, line = 1;
            for (int skipped = 0; skipped < numberOfRowsToSkip && position < text.Length; line++, skipped++)
            {
                int end = text.IndexOf('\n', position);
                position = end < 0 ? text.Length : end + 1;
            }

            var records = new List<(int Line, List<string> Values)>();
            while (position < text.Length)
            {
                int recordLine = line;
                var values = ReadRecord(text, delimiter, ref position, ref line, out string recordError);
                if (recordError != null)
                {
                    error = $"Line {recordLine}: {recordError}";
                    break;
                }
                if (removeExcelFormulaMarkup)
                {
                    values = values.Select(v => v.Length >= 3 && v.StartsWith("=\"") && v.EndsWith("\"") ? v.Substring(2, v.Length - 3) : v).ToList();
                }
                if (!(values.Count == 1 && values[0].Length == 0))
                {
                    records.Add((recordLine, values));
                }
            }

            List<string> names;
            if (firstRowContainsColumnNames && records.Count > 0)
            {
                names = records[0].Values;
                records.RemoveAt(0);
            }
            else
            {
                names = Enumerable.Range(1, records.Count == 0 ? 0 : records.Max(r => r.Values.Count)).Select(i => "Column" + i).ToList();
            }
            foreach (string name in names)
            {
                AddTextColumn(table, name);
            }

            foreach (var record in records)
            {
                if (record.Values.Count > table.Columns.Count)
                {
                    error = $"Line {record.Line}: {record.Values.Count} values, but the table has {table.Columns.Count} columns.";
                    break;
                }
                table.Rows.Add(record.Values.Concat(Enumerable.Repeat("", table.Columns.Count - record.Values.Count)).ToArray<object>());
            }
            return table;
        }

        /// <summary>
        /// Adds a text column under the name (ColumnN, N its number, where the name is empty), with
        /// _2, _3, ... after it where the table has that name already.
        /// </summary>
        public static void AddTextColumn(DataTable table, string name)
        {
            string column = name.Length == 0 ? "Column" + (table.Columns.Count + 1) : name;
            string unique = column;
            for (int n = 2; table.Columns.Contains(unique); n++)
            {
                unique = column + "_" + n;
            }
            table.Columns.Add(unique, typeof(string));
        }

        private static List<string> ReadRecord(string text, char delimiter, ref int position, ref int line, out string error)
        {
            error = null;
            var values = new List<string>();
            var value = new StringBuilder();
            bool quoted = false;
            while (position < text.Length)
            {
                char c = text[position++];
                if (quoted)
                {
                    if (c == '"' && position < text.Length && text[position] == '"')
                    {
                        value.Append('"');
                        position++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        line += c == '\n' ? 1 : 0;
                        value.Append(c);
                    }
                }
                else if (c == '"' && value.Length == 0)
                {
                    quoted = true;
                }
                else if (c == delimiter)
                {
                    values.Add(value.ToString());
                    value.Clear();
                }
                else if (c == '\n')
                {
                    line++;
                    break;
                }
                else if (c != '\r')
                {
                    value.Append(c);
                }
            }
            if (quoted)
            {
                error = "a quoted value is not closed.";
            }
            values.Add(value.ToString());
            return values;
        }
    }
}
