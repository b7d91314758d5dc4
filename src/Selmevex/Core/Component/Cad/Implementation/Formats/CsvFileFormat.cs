/*
 * Reads a CSV file into a data table and stores it on the document's workspace as an imported
 * attribute value, and writes a document's occurrences out as a CSV table. Import takes its
 * delimiter, header, skip-row, attribute-name and formula-markup settings from
 * CsvImportPreferences, parses with Csv.ReadCsvFile, and marks success only when no error text
 * comes back. Export may first swap in a layer-restructured document, then gives a StreamWriter to
 * the nested CsvOccurrenceWriter. That writer builds the whole string grid in memory before
 * writing it out row by row. Exceptions inside either try block become a failed IOutputArgs rather
 * than propagating.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Both import and export accept only the .csv extension.
    /// </summary>
    public class CsvFileFormat : CadFileFormat
    {
        public override FormatId Id => FormatIds.CsvFileFormat;

        public sealed override int ReadBit
        {
            get { return (24); }
        }

        public sealed override int WriteBit
        {
            get { return (512); }
        }

        /// <summary>
        /// Returns a failed result without opening the file when ReadLicensed is false.
        /// importPreferences must be a CsvImportPreferences; any other type throws
        /// InvalidCastException inside the try and is reported as a failed result.
        /// </summary>
        protected override IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            IOutputArgs importResults = new CoreOutputArgs();
            if (!ReadLicensed)
            {
                importResults.Success = false;
                importResults.ErrorMessage = "Required license to read CSV files could not be obtained.";
                return (importResults);
            }
            try
            {
                CsvImportPreferences qualifiedPreferences = (CsvImportPreferences)importPreferences;

                char delimiter = (char)qualifiedPreferences.Delimiter;
                bool firstRowContainsColumnNames = qualifiedPreferences.FirstRowContainsColumnNames;
                int numberOfRowsToSkip = (int)qualifiedPreferences.NumberOfRowsToSkip;
                string attributeName = qualifiedPreferences.AttributeName;
                bool processExcelFormulas = qualifiedPreferences.RemoveExcelFormulaMarkup;

                string outputError;
                DataTable dataTable = Csv.ReadCsvFile(fileName, delimiter, firstRowContainsColumnNames, numberOfRowsToSkip,
                    processExcelFormulas, out outputError);

                if (!String.IsNullOrEmpty(outputError))
                    importResults.ErrorMessage = outputError;

                // The table is added to the workspace even when the reader also returned error
                // text, so a table can be stored while Success ends up false.
                cadDocument.Workspace.AddImportedAttributeValue(attributeName, dataTable, importActionId);

                // Success depends only on whether outputError is empty, not on the table's
                // contents.
                if (String.IsNullOrEmpty(outputError))
                    importResults.Success = true;
                else
                {
                    importResults.Success = false;
                    importResults.ErrorMessage = outputError;
                }
            }
            catch (Exception e)
            {
                // The message carries the stack trace and only one level of inner exception, so
                // deeper inner exceptions are not reported.
                importResults.Success = false;
                importResults.ErrorMessage = "Error importing from CSV:  " + e.Message + " " + e.StackTrace;
                if (e.InnerException != null)
                {
                    importResults.ErrorMessage += "\n\nInner Exception:  " + e.InnerException.Message + " " + e.InnerException.StackTrace;
                }
            }
            return (importResults);
        }

        /// <summary>
        /// documentId is always set to null. Success starts true and is cleared only by an
        /// exception inside the try. The preference cast and the layer restructuring run before the
        /// try, so failures there reach the caller as exceptions.
        /// </summary>
        protected override IOutputArgs OnWriteDocument(string specifiedFileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId,
                                                ProgressTracker progressTracker, out string documentId)
        {
            documentId = null;
            IOutputArgs exportResults = new CoreOutputArgs() { Success = true };
            CsvExportPreferences qualifiedPreferences = (CsvExportPreferences)exportPreferences;

            ICadDocument finalDoc = cadDocument;
            // When RestructureByLayer is set, whatever FormatHelpers.CopyAndRestructureByLayer
            // returns is exported in place of cadDocument.
            if (qualifiedPreferences.RestructureByLayer)
            {
                finalDoc = FormatHelpers.CopyAndRestructureByLayer(finalDoc);
            }

            try
            {
                // StreamWriter creates or overwrites the file. The using block disposes it, which
                // flushes buffered text even if writing throws part-way.
                using (TextWriter c = new StreamWriter(specifiedFileName))
                {
                    CsvOccurrenceWriter writer = new CsvOccurrenceWriter(specifiedFileName, finalDoc,
                                         qualifiedPreferences, c);
                    writer.WriteOccurrences();
                }
            }
            catch (Exception e)
            {
                exportResults.ErrorMessage = e.Message;
                exportResults.Success = false;
            }
            return (exportResults);
        }

        public override string GetPopularName()
        {
            return ("Comma Separated Value");
        }

        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            return (new CsvImportPreferences());
        }

        protected override ICoreApplicationSettings CreateExportPreferences()
        {
            return (new CsvExportPreferences());
        }

        public override string[] GetImportSupportedFileExtensions()
        {
            return (new string[] {".csv"});
        }

        public override string[] GetExportSupportedFileExtensions()
        {
            return (new string[] {".csv"});
        }

        public override uint GetFormatGroupType()
        {
            return (24u);
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        private class CsvOccurrenceWriter
        {
            public CsvOccurrenceWriter(string specifiedFileName, ICadDocument cadDocument, CsvExportPreferences preferences, TextWriter writer)
            {
                this.specifiedFileName = specifiedFileName;
                this.cadDocument = cadDocument;
                this.preferences = preferences;
                this.writer = writer;
            }

            public void WriteOccurrences()
            {
                BuildData();
                WriteData();
            }

            /// <summary>
            /// Fills data with a header row plus one row per exported occurrence. A non-empty
            /// QueryName that matches no query throws, and the message is prefixed with the file
            /// name. A null or empty QueryName exports every occurrence except the root.
            /// </summary>
            private void BuildData()
            {
                ICadProduct product = cadDocument.GetProduct();
                ICadAssemblyOccurrence rootOccurrence = product.RootOccurrence;
                QueryInfo qi = product.Queries.FirstOrDefault(q => q.Name == preferences.QueryName);
                if (qi == null && !string.IsNullOrEmpty(preferences.QueryName))
                {
                    throw new Exception(string.Format("{0}:  Query '{1}' not found.", specifiedFileName, preferences.QueryName));
                }
                IEnumerable<ICadOccurrence> allOccurrences;
                if (qi == null)
                {
                    allOccurrences = product.AllOccurrencesExceptRoot;
                }
                else
                {
                    // Query results are narrowed to ICadOccurrence. The root is filtered out below
                    // because a query can return it too.
                    allOccurrences = new ProductSearcher(cadDocument, true, false)
                              .Search(qi.QueryExpression).OfType<ICadOccurrence>();
                }
                // Each occurrence is paired with its source id trail, its resolved transform text
                // (ToString(6)) and its formatted breadcrumb path. Non-component occurrences get
                // empty strings for all three. Rows sort by trail, with occurrence name and then
                // transform text breaking ties. The nested anonymous types are flattened by the
                // final Select.
                var occurrences = allOccurrences
                    .Where(occurrence => occurrence != rootOccurrence)
                    .Select(occurrence => new { occurrence, compOcc = occurrence as ICadComponentOccurrence })
                    .Select(a => new { a, trail = (a.compOcc != null && a.compOcc.SourceCadIdTrail != null) ? a.compOcc.SourceCadIdTrail.ToString() : "" })
                    .Select(a => new { a, trans = (a.a.compOcc != null) ? a.a.compOcc.GetFullyResolvedTransform().ToString(6) : "" })
                    .Select(a => new { a, bread = (a.a.a.compOcc != null) ? FormatPath(a.a.a.compOcc.BreadCrumbPath) : "" })
                    .OrderBy(a => a.a.a.trail)
                    .ThenBy(a => a.a.a.a.occurrence.GetAttributeValue(StandardAttributeIds.OccurrenceName))
                    .ThenBy(a => a.a.trans)
                    .Select(a => new { occurrence = a.a.a.a.occurrence, trail = a.a.a.trail, trans = a.a.trans, bread = a.bread })
                    .ToArray();
                // A type's attribute columns are added only if at least one exported occurrence is
                // of that type. Without GDT occurrences, for example, no GdtType columns appear.
                bool hasCompOccs = occurrences.Any(x => x.occurrence is ICadComponentOccurrence);
                bool hasGdt = occurrences.Any(x => x.occurrence is ICadGdtOccurrence);
                bool hasSup = occurrences.Any(x => x.occurrence is ICadSupplementalGeometryOccurrence);
                bool hasView = occurrences.Any(x => x.occurrence is ICadViewOccurrence);

                // Occurrence name is left out here because it is written as its own fixed column.
                // Component occurrences add instance and component attributes, plus only the
                // OwnAttributes of the component-occurrence type.
                var l = StandardDynamicObjectTypes.OccurrenceType.Attributes
                    .Where(a => a.Id != StandardAttributeIds.OccurrenceName)
                    .Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.OccurrenceType, Att = a })
                    .ToList();
                if (hasCompOccs)
                {
                    l.AddRange(StandardDynamicObjectTypes.InstanceType.Attributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.InstanceType, Att = a }));
                    l.AddRange(StandardDynamicObjectTypes.ComponentType.Attributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.ComponentType, Att = a }));
                    l.AddRange(StandardDynamicObjectTypes.ComponentOccurrenceType.OwnAttributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.ComponentOccurrenceType, Att = a }));
                }
                if (hasGdt)
                {
                    l.AddRange(StandardDynamicObjectTypes.GdtType.Attributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.GdtType, Att = a }));
                }
                if (hasSup)
                {
                    l.AddRange(StandardDynamicObjectTypes.SupplementalGeometryType.Attributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.SupplementalGeometryType, Att = a }));
                }
                if (hasView)
                {
                    l.AddRange(StandardDynamicObjectTypes.ViewType.Attributes.Select(a => new { Ot = (IDynamicObjectType)StandardDynamicObjectTypes.ViewType, Att = a }));
                }
                // IsNew and SourceImport never become columns. Columns sort by the concatenation
                // of type display name and attribute display name.
                var r = l
                    .Where(x => x.Att.Id != StandardAttributeIds.IsNew && x.Att.Id != StandardAttributeIds.SourceImport)
                    .OrderBy(x => x.Ot.DisplayName + x.Att.DisplayName)
                    .ToArray();

                // The leading 1 is the name column. With 10 attribute columns, tracking on gives 1
                // + 3 + 10 = 14 columns and tracking off gives 11. Five occurrences give 6 rows,
                // counting the header.
                numColumns = 1 + (preferences.DifferenceTracking ? 3 + r.Length : r.Length);
                numRows = occurrences.Length + 1;
                data = new string[numRows, numColumns];
                rowIndex = 0;
                // The header order here must match the value order in the row loop below: tracking
                // columns first, then name, then the sorted attributes.
                if (preferences.DifferenceTracking)
                {
                    AddValue("Occurrence.SourceCadIdTrail");
                    AddValue("Occurrence.GlobalTransform");
                    AddValue("Occurrence.Path");
                }
                AddValue("Occurrence.Name");
                foreach (var a in r)
                {
                    AddValue(a.Ot.DisplayName + "." + a.Att.DisplayName);
                }
                NewRow();

                // Each row must add exactly numColumns values. A column whose type does not match
                // the occurrence gets an empty cell, such as a GDT occurrence under a Component
                // column, so the cells stay aligned with the header.
                foreach (var a in occurrences)
                {
                    ICadOccurrence o = a.occurrence;
                    if (preferences.DifferenceTracking)
                    {
                        AddValue(a.trail);
                        AddValue(a.trans);
                        AddValue(a.bread);
                    }
                    AddValue(GetAttributeValue(o, StandardAttributeIds.OccurrenceName));
                    foreach (var b in r)
                    {
                        if (b.Ot == StandardDynamicObjectTypes.OccurrenceType)
                        {
                            AddValue(GetAttributeValue(o, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.ComponentOccurrenceType && o is ICadComponentOccurrence co)
                        {
                            AddValue(GetAttributeValue(co, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.ComponentType && o is ICadComponentOccurrence componentOcc)
                        {
                            AddValue(GetAttributeValue(componentOcc.DagComponent, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.InstanceType && o is ICadComponentOccurrence instanceOcc)
                        {
                            AddValue(GetAttributeValue(instanceOcc.Instance, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.GdtType && o is ICadGdtOccurrence gdtOcc)
                        {
                            AddValue(GetAttributeValue(gdtOcc.ReferencedEntity, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.SupplementalGeometryType && o is ICadSupplementalGeometryOccurrence supOcc)
                        {
                            AddValue(GetAttributeValue(supOcc.ReferencedEntity, b.Att.Id));
                        }
                        else if (b.Ot == StandardDynamicObjectTypes.ViewType && o is ICadViewOccurrence viewOcc)
                        {
                            AddValue(GetAttributeValue(viewOcc.ReferencedEntity, b.Att.Id));
                        }
                        else
                        {
                            AddValue("");
                        }
                    }
                    NewRow();
                }
            }

            /// <summary>
            /// A deleted attribute gives an empty cell instead of its text.
            /// </summary>
            private static string GetAttributeValue(IDynamicObject dynamicObject, DynamicAttributeId attributeId)
            {
                if (dynamicObject.IsAttributeDeleted(attributeId))
                {
                    return ("");
                }
                return (dynamicObject.GetAttributeValueAsText(attributeId));
            }

            /// <summary>
            /// Moves to the next row and resets the column cursor. Adding more than numColumns
            /// values before calling this overruns the array bounds.
            /// </summary>
            private void NewRow()
            {
                rowIndex++;
                columnIndex = 0;
            }

            /// <summary>
            /// Builds a slash-led path with one segment per id. The workspace becomes "My
            /// Assembly", DAG nodes give their PublishedName, and other entities give "?". For
            /// example, ids for the workspace and a part named Bolt give "/My Assembly/Bolt". An
            /// empty path gives "".
            /// </summary>
            private string FormatPath(CadDocBreadCrumbPath path)
            {
                ICadProduct p = cadDocument.GetProduct();
                string s = "";
                foreach (int id in path.Path)
                {
                    s += "/";
                    ICadEntity e = p.EntityById(id);
                    if (e is Workspace)
                    {
                        s += "My Assembly";
                    }
                    else if (e is ICadDagBase dag)
                    {
                        s += dag.PublishedName;
                    }
                    else
                    {
                        s += "?";
                    }
                }
                return (s);
            }

            /// <summary>
            /// Null becomes an empty string before escaping, and every cell, including headers,
            /// passes through CsvLite.Escape.
            /// </summary>
            private void AddValue(string value)
            {
                value = CsvLite.Escape(value ?? "");
                data[rowIndex, columnIndex++] = value;
            }

            /// <summary>
            /// Cells are joined with a hard-coded comma, with none after the last cell, whatever
            /// delimiter import uses. Each row ends with Environment.NewLine.
            /// </summary>
            private void WriteData()
            {
                rowIndex = 0;
                while (rowIndex < numRows)
                {
                    columnIndex = 0;
                    while (columnIndex < numColumns)
                    {
                        string s = data[rowIndex, columnIndex];
                        writer.Write(s);
                        if (columnIndex < numColumns - 1)
                        {
                            writer.Write(",");
                        }
                        columnIndex++;
                    }
                    writer.Write(Environment.NewLine);
                    rowIndex++;
                }
            }

            private readonly string specifiedFileName;
            private readonly ICadDocument cadDocument;
            private readonly CsvExportPreferences preferences;
            private readonly TextWriter writer;
            /// <summary>
            /// Row-major grid sized by BuildData. The cursors are shared by AddValue, NewRow and
            /// WriteData, and WriteData resets them before use.
            /// </summary>
            private string[,] data;
            private int columnIndex;
            private int rowIndex;
            private int numRows;
            private int numColumns;
        }
    }
}
