/*
 * Reads CATIA V4 model files through the inherited ReadHoopsFile path, tagging the read with the
 * CATIA_V4 interop format. The other members give the importer its format id, the accepted file
 * extensions, its display name, its read and write bit values, and a preferences object of its own
 * type.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
	public class CatiaV4FileFormat : InteropFormat
    {
		public override FormatId Id 
		{
			get
			{
				return FormatIds.CatiaV4FileFormat;
			}
		}

        /// <summary>
        /// Only the file name, target document and action id are passed on; the preferences and
        /// progress tracker arguments are not used here.
        /// </summary>
        protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            return ReadHoopsFile(inFileName, EInteropFormats.CATIA_V4, cadDocument, importActionId);
        }

        public override string[] GetImportSupportedFileExtensions()
        {
            return new string[] { ".model", ".session", ".exp" };
        }

        public override string GetPopularName()
        {
            return "CATIA V4";
        }

        public sealed override int ReadBit
        {
            get { return 55480; }
        }

        public sealed override int WriteBit
        {
            get { return 55480; }
        }

        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            return new CatiaV4FileFormatImportPreferences();
        }
    }

    /// <summary>
    /// Declares no members and inherits every setting from its base class.
    /// </summary>
    public class CatiaV4FileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
    {
    }
}
