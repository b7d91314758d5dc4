/*
 * Imports arbitrary files by attaching each one to the CAD document as a file entry with a newly
 * allocated id. A multi-file encoded name is decoded and each file is handled in turn. Missing
 * files and .exe or .js files are rejected with an error status.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System;
using System.IO;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	public class GenericFileImportFormat : CadFileFormat
	{
		public override FormatId Id => FormatIds.GenericFileImportFileFormat;

		public override string[] GetImportSupportedFileExtensions()
		{
			// The wildcard extension accepts files of any type here. Rejected types are filtered
			// later in AddFile.
			return new string[] { ".*" };
		}

		public override string GetPopularName()
		{
			return "Generic File Content";
		}

		public sealed override int ReadBit => 512;

		public sealed override int WriteBit => 512;

		public override uint GetFormatGroupType()
		{
			return 8;
		}

		protected override ICoreApplicationSettings CreateImportPreferences()
		{
			return new GenericFileImportPreferences();
		}

		protected override IOutputArgs OnReadDocument( string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker )
		{
			// Starts as success. Any rejected file turns it into failure, but the other files are
			// still added.
			IOutputArgs status = new CoreOutputArgs { Success = true };

			if ( MultiFilenameHelpers.IsMultiFileEncodedString( fileName ) )
			{
				var fileList = MultiFilenameHelpers.DecodeMultipleFilenames( fileName );
				foreach ( string file in fileList )
				{
					AddFile( file, cadDocument, importActionId, status );
				}
			}
			else
			{
				AddFile( fileName, cadDocument, importActionId, status );
			}

			return status;
		}

		/// <summary>
		/// A later failure overwrites the error message of an earlier one, so only the last message
		/// remains.
		/// </summary>
		private static void AddFile( string fileName, ICadDocument cadDocument, int importActionId, IOutputArgs status )
		{
			if ( File.Exists( fileName ) )
			{
				string fileExtension = Path.GetExtension( fileName )?.ToUpperInvariant();

				// The extension is upper-cased, so .exe, .Exe and .EXE are all rejected.
				if ( fileExtension == ".EXE" || fileExtension == ".JS" )
				{
					status.Success = false;
					status.ErrorMessage = "File extension not supported.";
				}
				else
				{
					cadDocument.AddFile( new CadDocFile( cadDocument.AllocateNewId(), importActionId, fileName ) );
				}
			}
			else
			{
				status.Success = false;
				status.ErrorMessage = "File '" + fileName + "' does not exist.";
			}
		}
	}

	public class GenericFileImportPreferences : CoreApplicationSettings
	{
	}
}
