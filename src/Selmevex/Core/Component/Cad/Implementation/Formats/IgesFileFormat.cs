/*
 * Imports .iges and .igs files by handing them to the inherited ReadHoopsFile with the IGES
 * interop format. Licensing comes from InteropFormat: both bits are 55480, so either that bit or
 * any advanced-format license enables the format.
 */
using System.ComponentModel;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class IgesFileFormat : InteropFormat
    {
        #region Accessors
        public override FormatId Id => FormatIds.IgesFileFormat;
        #endregion

        #region OnReadDocument

        protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            // The import preferences and progress tracker passed in are not forwarded to the
            // reader.
            return ReadHoopsFile(inFileName, EInteropFormats.IGES, cadDocument, importActionId);
        }
        #endregion

        #region Extension Functions
        public override string[] GetImportSupportedFileExtensions() => new string[] { ".iges", ".igs" };

        public override string GetPopularName() => "IGES";
        #endregion

        #region Accessors
        public sealed override int ReadBit => 55480;
        public sealed override int WriteBit => 55480;

        #endregion

        protected override ICoreApplicationSettings CreateImportPreferences() => new IgesFileFormatImportPreferences();
    }
    /// <summary>
    /// Adds no settings; every import option comes from the base class.
    /// </summary>
    public class IgesFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
    {
    }
}
