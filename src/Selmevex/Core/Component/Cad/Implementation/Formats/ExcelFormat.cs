/*
 * Imports an Excel worksheet as a table and exports CAD data by filling a template workbook. On
 * import, the chosen worksheet is read into a DataTable, which is stored on the workspace under
 * the configured table name. On export, every text cell of each template worksheet is checked for
 * a templated expression. Matching cells are parsed and grouped by object type and row, and the
 * groups are sorted top to bottom. Each group is evaluated once per record of its collection.
 * Every value is buffered one row below the previous one, while cells of later groups beneath are
 * pushed down. Each group's buffer is flushed to the worksheet before the next group starts.
 */
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class ExcelFormat : CadFileFormat
    {
        public override FormatId Id => FormatIds.ExcelFormat;

        /// <summary>
        /// Fails at once when ReadLicensed is false. Otherwise success depends only on whether the
        /// helper reports a message. Any exception, including a wrong preferences type, becomes a
        /// failed status.
        /// </summary>
        protected override IOutputArgs OnReadDocument( string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker )
		{
			IOutputArgs Status = new CoreOutputArgs();

			if ( !ReadLicensed )
			{
				Status.Success = false;
				Status.ErrorMessage = "Required license to read Excel files could not be obtained.";
				return Status;
			}

			// Try to read the Excel spreadsheet into a DataTable object.
			try
			{
				ExcelImportPreferences prefs = (ExcelImportPreferences)importPreferences;
				// A wrong preferences type throws an InvalidCastException here, which the catch
				// below turns into a failure.
				DataTable table = ExcelClientHelpers.GetDataTable( fileName, prefs.NumberOfRowsToSkip, true, prefs.Worksheet, prefs.PreserveEmptyColumns, out string message );

				if ( !String.IsNullOrEmpty( message ) )
					Status.ErrorMessage = message;

				// The table is stored even when a message came back, so a failed status can still
				// leave an imported value in the workspace.
				cadDocument.Workspace.AddImportedAttributeValue( prefs.AttributeName, table, importActionId );

				if ( String.IsNullOrEmpty( message ) )
					Status.Success = true;
				else
				{
					Status.Success = false;
					Status.ErrorMessage = message;
				}
			}
			catch ( Exception ex )
			{
				Status.Success = false;
				// The stack trace goes into the user-facing message. Only one level of inner
				// exception is appended.
				Status.ErrorMessage = "Error importing from Excel:  " + ex.Message + " " + ex.StackTrace;

				if ( ex.InnerException != null )
					Status.ErrorMessage += "\n\nInner Exception:  " + ex.InnerException.Message + " " + ex.InnerException.StackTrace;
			}

			return Status;
		}

        /// <summary>
        /// Shared by every FindTemplatedCells call on this instance to parse the ITEMS option of a
        /// cell.
        /// </summary>
        readonly QueryJsExpressionValueParser itemsParser = new QueryJsExpressionValueParser( "ITEMS" );

        /// <summary>
        /// Fills a copy of the template workbook: the templated cells of each worksheet, limited
        /// to the entities of the named query, if any.
        /// </summary>
        protected override IOutputArgs OnWriteDocument( string fileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId, ProgressTracker progressTracker, out string documentId )
        {
            // No document id is ever produced for this format.
            documentId = null;
            var prefs = (ExcelExportPreferences)exportPreferences;
            try
            {
                ICadProduct product = cadDocument.GetProduct();
                // A blank name means no filtering. A name that matches no query throws, and the
                // catch below reports it as a failure.
                QueryInfo query = string.IsNullOrEmpty( prefs.QueryName ) ? null
                    : product.Queries.FirstOrDefault( q => q.Name == prefs.QueryName ) ?? throw new Exception( $"Query '{prefs.QueryName}' not found." );
                var interpreter = new QueryJsInterpreter( product );
                // One interpreter serves all worksheets and groups, so its return types, context
                // and record fields carry over between them and are reset before each use.
                SetNormalInterpreterReturnTypes( interpreter );
                var workbook = ExcelClientHelpers.OpenWorkbook( prefs.TemplateFile );
                foreach ( var worksheet in ExcelClientHelpers.GetWorksheets( workbook ) )
                {
                    // Text cells that hold no template become null and are dropped here.
                    var templatedCells = worksheet.TextCells.Select( c => FindTemplatedCells( c.Value, c.Row, c.Column ) ).Where( c => c != null ).ToList();
                    // The query search runs again for each worksheet, because the allowed-ID set
                    // is built inside the loop.
                    UpdateTemplatedWorksheet( templatedCells, new QueryJsParser(), product, interpreter, worksheet, progressTracker, BuildAllowedIdsFromQuery( query, cadDocument ) );
                }
                ExcelClientHelpers.SaveWorkbook( workbook, fileName );
                return new CoreOutputArgs { Success = true };
            }
            catch ( Exception ex )
            {
                // Unlike import, only the exception message is reported, with no stack trace.
                return new CoreOutputArgs { Success = false, ErrorMessage = ex.Message };
            }
        }

        public override string[] GetImportSupportedFileExtensions()
		{
			// Import accepts .xls, but export (below) writes only .xlsx and .xlsm.
			return new string[] { ".xlsx", ".xlsm", ".xls" };
		}

		public override string[] GetExportSupportedFileExtensions()
		{
			return new string[] { ".xlsx", ".xlsm" };
		}

		public override string GetPopularName()
		{
			return "Excel";
		}

		public sealed override int ReadBit => 24;

		public sealed override int WriteBit => 24;

		public override uint GetFormatGroupType()
		{
			return 88;
		}

		protected override ICoreApplicationSettings CreateImportPreferences()
		{
			return new ExcelImportPreferences();
		}

		protected override ICoreApplicationSettings CreateExportPreferences()
		{
			return new ExcelExportPreferences();
		}

		/// <summary>
		/// Restricts expression results to scalar values, Bitmap and Hyperlink. Custom ITEMS
		/// evaluation narrows this to object[] for a moment and then calls this again to restore
		/// it.
		/// </summary>
		private static void SetNormalInterpreterReturnTypes( QueryJsInterpreter interpreter )
		{
			interpreter.SetAllowedReturnTypes( new Type[] {
				typeof(string),
				typeof(int),
				typeof(uint),
				typeof(double),
				typeof(float),	// May be needed for chaining math functions specific to floats.
				typeof(short),
				typeof(ushort),
				typeof(long),
				typeof(ulong),
				typeof(decimal),
				typeof(bool),
				typeof(byte),
				typeof(char),
				typeof(Bitmap),
				typeof(sbyte),
				typeof(Hyperlink) } );
		}

		/// <summary>
		/// Builds a set of IDs for a given query.
		/// </summary>
		/// <param name="query">The query info object.</param>
		/// <param name="cadDocument">The CAD document.</param>
		/// <returns>The dictionary of IDs. Returns null if query is null.</returns>
		private static Dictionary<int, bool> BuildAllowedIdsFromQuery( QueryInfo query, ICadDocument cadDocument )
		{
			// A null result means no filtering, because UpdateTemplatedWorksheet filters only when
			// allowedIds is non-null.
			if ( query == null )
				return null;

			// Used as a set: every stored value is true, and the indexer makes duplicate IDs
			// harmless.
			Dictionary<int, bool> lookupTable = new Dictionary<int, bool>( 100 );
			// Results that are not ICadOccurrence are dropped and add no IDs.
			foreach ( ICadOccurrence value in new ProductSearcher( cadDocument, true, true ).Search( query.QueryExpression, null ).OfType<ICadOccurrence>() )
			{
				lookupTable[value.Id] = true;

				// If we have a component occurrence include the top-level component and the instance.
				if ( value is ICadComponentOccurrence occurrence )
				{
					// The component and its instance are added too, so rows of those entity types
					// also pass the filter for this occurrence.
					lookupTable[occurrence.DagComponent.Id] = true;
					lookupTable[occurrence.Instance.Id] = true;
				}
				else if ( value is ICadChildOccurrence occurrence2 )
				{
					// If we have a child occurrence include the referenced entity.
					lookupTable[occurrence2.ReferencedEntity.Id] = true;
				}
			}

			return lookupTable;
		}

        private ExcelClientHelpers.CellWrapper FindTemplatedCells( string cellValue, int rowNumber, int columnNumber )
        {
			// Returns null when the cell text is not a template field, so plain text is never
			// touched.
			TemplatedMScriptFieldInfo info = QueryJsHelpers.GetTemplatedFieldInfo( cellValue, itemsParser );
			if ( info == null )
				return null;

			return new ExcelClientHelpers.CellWrapper( rowNumber, columnNumber, info.Statement, info.AutosizeColumnOption, info.ForcedGrouping, info.ItemsCollectionValue );
		}

        /// <summary>
        /// Evaluates one worksheet. Expressions are parsed, cells are grouped, and each group is
        /// populated and flushed in row order. Row shifts from earlier groups move the positions of
        /// later ones before those later groups are written.
        /// </summary>
        private void UpdateTemplatedWorksheet( IEnumerable<ExcelClientHelpers.CellWrapper> templatedCells, QueryJsParser parser, ICadProduct product, QueryJsInterpreter interpreter, ExcelClientHelpers.WorksheetWrapper worksheet, ProgressTracker progressTracker, Dictionary<int, bool> allowedIds )
        {
            //
            // Parse the cell expressions into AST nodes.
            //
            var parsedCells = templatedCells.Select( c =>
            {
                try
                {
                    // Parsing is deferred: this lambda runs only when BuildGroups enumerates the
                    // sequence. The ITEMS expression is parsed only if the cell has one.
                    return new ParsedCell( c, parser.Parse( c.Value ), c.ItemsCollectionValue == null ? null : parser.Parse( c.ItemsCollectionValue ) );
                }
                catch ( QueryJsException exc )
                {
                    var message = exc.Message;
                    message += ":\n" + QueryJsParser.FormatErrorAtSourceIndex( c.Value, exc.SourceIndex );
                    // The message names the worksheet and the cell's current row and column. The
                    // original exception is not kept as the inner exception.
                    throw new Exception( $"Error parsing expression in worksheet '{worksheet.Name}', row {c.Row}, column {c.Column}:\n{message}" );
                }
            } );

			//
			// Build groups of cells.
			//
			List<CellGroup> cellGroups = BuildGroups(parsedCells);

            // One progress step per cell group.
            progressTracker.Init( cellGroups.Count );
            progressTracker.SetStatus( "Populating worksheet '" + worksheet.Name + "'..." );

            foreach ( CellGroup group in cellGroups )
            {
				DynamicObjectTypeId objectType = group.ObjectTypeId;
                int rowsInserted = 0;

                // All cells in a group share one row, because BuildGroups keys groups by row, so
                // the first cell gives that row.
                int thisCellGroupStartingRow = group.Cells.First().Cell.Row;
                int thisCellGroupStartingColumn = group.Cells.Min( c => c.Cell.Column );
                // Whole groups are collected: if any cell of another group lies below within this
                // column span, every cell of that group is shifted, even cells outside the span.
                int thisCellGroupEndingColumn = group.Cells.Max( c => c.Cell.Column );

                // Only get (and update) those cells which are in a column >= the dataset used by the current group, and are not
                // part of the group we're populating, AND are below us (they will have a higher row index).
                var cellsBelow = cellGroups
                        .Where( cg => cg.Cells.Any( c => c.Cell.Row > thisCellGroupStartingRow && c.Cell.Column >= thisCellGroupStartingColumn && c.Cell.Column <= thisCellGroupEndingColumn ) )
                        .SelectMany( cg => cg.Cells )
                        .ToArray();

                QueryJsAstNode[] customCollections = group.Cells
                        .Select( c => c.CustomItemsCollection )
                        .Where( ic => ic != null )
                        .ToArray();

                // Each group may define at most one ITEMS collection.
                if ( customCollections.Length > 1 )
                    throw new Exception( "Only one custom items collection can be specified with ITEMS=..." );

                // No collection was detected, so the cells are evaluated with no object context
                // and a record number of 1.
                if ( objectType == DynamicObjectTypeId.InvalidId )
                {
                    ThrowExceptionIfCustomCollectionIsDefined( customCollections, objectType );

                    interpreter.ObjectContext = null;
                    interpreter.RecordCount = 0;
                    interpreter.RecordNumber = 1;

                    InterpretTemplatedCells( interpreter, group, ref rowsInserted, cellsBelow );
                }
                else
                {
                    object[] objects;
                    // Built-in collection: objects come from the product and are filtered by the
                    // query when one was given.
                    if ( objectType != DynamicObjectTypeId.CustomCollection )
                    {
                        ThrowExceptionIfCustomCollectionIsDefined( customCollections, objectType );

                        var querySource = product.GetDynamicObjectCollectionForExport( objectType );
                        // Inspection characteristics, process steps and the workspace are always
                        // exported in full, even when a query is set.
                        if ( allowedIds != null && objectType != StandardDynamicObjectTypes.InspectionCharacteristicType.Id
                                               && objectType != StandardDynamicObjectTypes.ProcessStepType.Id
                                               && objectType != StandardDynamicObjectTypes.WorkspaceType.Id )
                        {
                            // While filtering, only ICadEntity objects whose Id is in the query
                            // set are kept.
                            querySource = querySource.OfType<ICadEntity>().Where( e => allowedIds.ContainsKey( e.Id ) );
                        }

                        objects = querySource.Cast<object>().ToArray();
                    }
                    else
                    {
                        // A CustomCollection group with no ITEMS expression cannot be evaluated.
                        if ( customCollections.Length == 0 )
                            throw new Exception( "Custom items collection has not been specified with ITEMS=..." );

                        interpreter.SetAllowedReturnTypes( new Type[] { typeof(object[]) } );
                        // The ITEMS expression must yield object[]. Its elements become the
                        // records, just as built-in objects do.
                        objects = (object[])interpreter.Interpret( customCollections[0] );
                        SetNormalInterpreterReturnTypes( interpreter ); // go back to the expected return types
                    }

                    // Records and RecordCount are shared with every record's evaluation. For
                    // example, with 3 objects, InterpretTemplatedCells runs 3 times, with
                    // RecordNumber 1, 2 and 3 and the matching ObjectContext.
                    interpreter.RecordCount = objects.Length;
                    interpreter.Records = objects;

                    for ( int i = 0; i < objects.Length; ++i )
                    {
                        interpreter.ObjectContext = objects[i];
                        interpreter.RecordNumber = i + 1;

                        InterpretTemplatedCells( interpreter, group, ref rowsInserted, cellsBelow );
                    }
                    // Records are cleared so the next group does not see this group's objects.
                    interpreter.Records = null;

                    // With no records nothing was buffered, so each cell gets null at its own
                    // position instead of keeping its template text untouched.
                    if ( objects.Length == 0 )
                    {
                        foreach ( ParsedCell parsedCell in group.Cells )
                            group.InsertValueIntoBuffer( parsedCell, null );
                    }
                }

                // Each group has its own buffer, written after all its records have been
                // evaluated.
                group.FlushBuffer( worksheet );

                progressTracker.FinishedItem();
            }
        }

        /// <summary>
        /// Throws only when exactly one collection exists. More than one has already been rejected
        /// by the caller. An unrecognised type id is reported as "unknown".
        /// </summary>
        private static void ThrowExceptionIfCustomCollectionIsDefined( QueryJsAstNode[] customCollections, DynamicObjectTypeId objectTypeId )
        {
            if ( customCollections.Length == 1 )
            {
                var typeForException = StandardDynamicObjectTypes.TypeById( objectTypeId );
                string typeName = typeForException != null ? typeForException.DisplayName : "unknown";

                throw new Exception( "Custom collections (ITEMS=\"...\") cannot be mixed with the built-in collection '" + typeName + "'." );
            }
        }

        /// <summary>
        /// Writes one output row per table record of the current object. Each pass evaluates every
        /// cell of the group and buffers its value at that cell's next insertion point.
        /// rowsInserted is passed by ref, so it keeps counting across all records of the group.
        /// </summary>
        private static void InterpretTemplatedCells( QueryJsInterpreter interpreter, CellGroup cellGroup, ref int rowsInserted, ParsedCell[] cellsBelow )
        {
            // Clears table-row state from the previous record, so NextTableRecord starts from the
            // first table row.
            interpreter.ResetTableData(); // Reset repeated row, RI is always zero (this is used for nested CTX execution)

            // Loop EVAL_NEXT until we've captured all table data.
            do
            {
                foreach ( ParsedCell parsedCell in cellGroup.Cells )
                {
                    try
                    {
                        var value = interpreter.Interpret( parsedCell.Ast );
                        cellGroup.InsertValueIntoBuffer( parsedCell, value );
                    }
                    catch ( QueryJsException exc )
                    {
                        var message = exc.Message;
                        // The source shown in the error is the AST text wrapped in three literal
                        // braces on each side, because each doubled brace in the interpolated
                        // string is an escaped brace.
                        message += ":\n" + QueryJsParser.FormatErrorAtSourceIndex( $"{{{{{{{parsedCell.Ast}}}}}}}", exc.SourceIndex );
                        throw new Exception( $"Error interpreting expression at row {parsedCell.Cell.Row}, column {parsedCell.Cell.Column}:\n{message}" );
                    }
                }

                // Counts rows written by this group so far, over all records.
                ++rowsInserted;

                // Apply shifting to all cells below this group.
                if ( rowsInserted > 1 )
                {
                    // The first row fills the template row itself, so nothing shifts. From the
                    // second row on, each row pushes the cells below down by one. For example, 3
                    // rows in total move them down 2 rows.
                    foreach ( var shifted in cellsBelow )
                        shifted.MoveDown();
                }
            }
            while ( interpreter.NextTableRecord() );
        }

		/// <summary>
		/// Groups cells by the pair of object type and row, so cells on one row that use the same
		/// collection advance together. Groups are then ordered by row, then by the column of their
		/// first cell.
		/// </summary>
		List<CellGroup> BuildGroups( IEnumerable<ParsedCell> parsedCells )
		{
			var groups = new ListMap<Tuple<DynamicObjectTypeId, int>, ParsedCell>( initialCapacity: 10 );

			foreach ( var parsedCell in parsedCells )
			{
                if ( parsedCell.Cell.ForcedGrouping != DynamicObjectTypeId.InvalidId )
                {
                    // A forced grouping overrides the type detected from the expression.
                    groups.Add( new Tuple<DynamicObjectTypeId, int>( parsedCell.Cell.ForcedGrouping, parsedCell.Cell.Row ), parsedCell );
                    continue;
                }

                // Cells whose expression refers to no collection get InvalidId and are evaluated
                // once without an object context.
                DynamicObjectTypeId objectType = QueryJsObjectCollectionSearchVisitor.DetectObjectType( parsedCell.Ast );
				groups.Add( new Tuple<DynamicObjectTypeId, int>( objectType, parsedCell.Cell.Row ), parsedCell );
			}

            var cellGroups = new List<CellGroup>( groups.Select( pair => new CellGroup( pair.Key.Item1, pair.Value ) ) );
			// Top-to-bottom order means a lower group is shifted by every group above it before
			// its own values are buffered.
			cellGroups.Sort( ( x, y ) => {
                // Sort them logically so we don't mess up the shifting when we insert one at a time.
                int rowComparison = x.Cells.First().Cell.Row.CompareTo( y.Cells.First().Cell.Row );
                if ( rowComparison != 0 )
                    return rowComparison;

                return x.Cells.First().Cell.Column.CompareTo( y.Cells.First().Cell.Column );
            } );

            return cellGroups;
		}
	}

    /// <summary>
    /// Holds the cells that are evaluated together for one collection, plus the buffer that
    /// collects their values until FlushBuffer writes them.
    /// </summary>
    public class CellGroup
    {
        readonly List<ParsedCell> cells;
        readonly ExcelClientHelpers.DataBuffer buffer = new ExcelClientHelpers.DataBuffer();
        public CellGroup( DynamicObjectTypeId objectTypeId, List<ParsedCell> cells )
        {
            ObjectTypeId = objectTypeId;
            this.cells = cells;
        }

        public DynamicObjectTypeId ObjectTypeId { get; }

        public IEnumerable<ParsedCell> Cells => cells;

        public void FlushBuffer( ExcelClientHelpers.WorksheetWrapper worksheet )
        {
            buffer.Flush( worksheet );
        }

        public void InsertValueIntoBuffer( ParsedCell cell, object value )
        {
            // Each value goes to the cell's current insertion point, which then moves down one
            // row. For example, a cell at row 4 receives values at rows 4, 5, 6 and so on.
            int row = cell.NextInsertionPoint.Row;
            int column = cell.NextInsertionPoint.Column;
            // Column options are set again on each insert, using the autosize option of the cell
            // that writes to that column.
            buffer.SetColumnOptions( column, cell.Cell.AutosizeColumnOption );
            buffer.Buffer( row, column, value );

            cell.NextInsertionPoint = new ExcelClientHelpers.RowColumn( row + 1, column );
        }
    }

    /// <summary>
    /// Pairs a template cell with its parsed expression and optional ITEMS expression.
    /// NextInsertionPoint tracks where its next value will be written.
    /// </summary>
    public class ParsedCell
    {
        public ParsedCell( ExcelClientHelpers.CellWrapper cell, QueryJsAstNode ast, QueryJsAstNode customItemsCollection )
        {
            Cell = cell;
            Ast = ast;
            CustomItemsCollection = customItemsCollection;

            // The first value overwrites the template cell itself.
            NextInsertionPoint = new ExcelClientHelpers.RowColumn( cell.Row, cell.Column );
        }

        public ExcelClientHelpers.CellWrapper Cell { get; }

        public QueryJsAstNode Ast { get; }

        public ExcelClientHelpers.RowColumn NextInsertionPoint { get; set; }

        public QueryJsAstNode CustomItemsCollection { get; }

        /// <summary>
        /// Shifting moves both the cell position and the pending insertion point, so rows already
        /// buffered are not written over.
        /// </summary>
        public void MoveDown()
        {
            Cell.MoveDown();
            NextInsertionPoint.MoveDown();
        }
    }

    /// <summary>
    /// Import settings are stored in the settings indexer under string keys. The getters cast the
    /// stored values to the property types.
    /// </summary>
    public class ExcelImportPreferences : CoreApplicationSettings
    {
        /// <summary>
        /// Shared by the preference attribute and the indexer, so both refer to the same stored
        /// setting.
        /// </summary>
        public const string AttributeNameKey = "AttributeName";
        [PreferenceKey(AttributeNameKey, "Selmevex.Core.Component.Cad.Implementation.Formats.ExcelFormat.AttributeName")]
        [Category( "General" )]
        [DisplayName( "Table name" )]
        [Description( "Specify the name of the table. This name will be used to refer to the table in export templates and recipe actions." )]
        [DefaultSettingValue( "My Table" )]
        [UserScopedSetting]
        public string AttributeName
        {
            get => (string)this[AttributeNameKey];
            set => this[AttributeNameKey] = value;
        }

        [PreferenceKey( "NumberOfRowsToSkip", "Selmevex.Core.Component.Cad.Implementation.Formats.ExcelFormat.NumberOfRowsToSkip" )]
        [Category( "General" )]
        [DisplayName( "Number of rows to skip" )]
        [Description( "The number of rows to skip over before reading the column names and table data." )]
        [DefaultSettingValue( "0" )]
        [UserScopedSetting]
        public uint NumberOfRowsToSkip
        {
            get => (uint)this["NumberOfRowsToSkip"];
            set => this["NumberOfRowsToSkip"] = value;
        }

        [PreferenceKey( "Worksheet", "Selmevex.Core.Component.Cad.Implementation.Formats.ExcelFormat.Worksheet" )]
        [Category( "General" )]
        [DisplayName( "Excel worksheet name" )]
        [Description( "The name of the worksheet within the Excel Workbook." )]
        [DefaultSettingValue( "Sheet1" )]
        [UserScopedSetting]
        [Browsable( true )]
        public string Worksheet
        {
            get => (string)this["Worksheet"];
            set => this["Worksheet"] = value;
        }

        [PreferenceKey( "PreserveEmptyColumns" )]
        [Category( "General" )]
        [DisplayName( "Preserve empty columns" )]
        [Description( "Set this to true to preserve the empty columns on the right-most side of the table. This setting does not affect empty columns that are between populated columns." )]
        [DefaultSettingValue( "false" )]
        [UserScopedSetting]
        [Browsable( true )]
        public bool PreserveEmptyColumns
        {
            get => (bool)this["PreserveEmptyColumns"];
            set => this["PreserveEmptyColumns"] = value;
        }
    }

    /// <summary>
    /// Export settings are the template workbook path and an optional query name that limits
    /// exported entities.
    /// </summary>
    public class ExcelExportPreferences : CoreApplicationSettings
	{
		public const string TemplateFileKey = "TemplateFile";
		[PreferenceKey(TemplateFileKey, "Selmevex.Core.Component.Cad.Implementation.Formats.ExcelFormat.TemplateFile")]
		[Category( "General" )]
		[DisplayName( "Excel template file" )]
		[Description( "The full path of the Excel file that will be used as the template." )]
		[DefaultSettingValue( "" )]
		[UserScopedSetting]
		[Editor( typeof( CoreFileNameEditor ), typeof( UITypeEditor ) )]
		public string TemplateFile
		{
			get => (string)this[TemplateFileKey];
			set => this[TemplateFileKey] = value;
		}

        [PreferenceKey( "Query", "Selmevex.Core.Component.Cad.Implementation.Formats.ExcelFormat.Query" )]
        [Category( "General" )]
        [DisplayName( "Limit results by query" )]
        [Description( "Specify a query name here to limit the exported data to entities that are found by the query. Leave this blank to export all entity data." )]
        [DefaultSettingValue( "" )]
        [UserScopedSetting]
        public string QueryName
        {
            get => (string)this["QueryName"];
            set => this["QueryName"] = value;
        }

        /// <summary>
        /// Only TemplateFile is exposed to recipe visitors. The callback lets a visitor replace the
        /// path. QueryName is not visited.
        /// </summary>
        public override void AcceptVisitor( ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor )
		{
			var typeKeys = PreferenceOptionMapper.GetKeys( this );
			visitor.VisitFilenamePreference( owningActionInfo, formatId, typeKeys[TemplateFileKey], TemplateFile, ( newFilename ) => TemplateFile = newFilename );
		}
	}
}
