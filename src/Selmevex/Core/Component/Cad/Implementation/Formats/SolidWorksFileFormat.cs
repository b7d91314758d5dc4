/*
 * Imports .sldprt and .sldasm files through the inherited ReadHoopsFile, with the license rule
 * from InteropFormat. Its import preferences come from
 * CadFileFormatImportPreferencesWithNonParasolidOptions, a different base class from the IGES and
 * Inventor settings.
 */
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class SolidWorksFileFormat : InteropFormat
    {
        #region OnReadDocument
        protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            // Parts and assemblies use the same interop format value; the preferences and progress
            // tracker passed in are not forwarded.
            return ReadHoopsFile(inFileName, EInteropFormats.SLD12, cadDocument, importActionId);
        }
        #endregion

        #region Extension Functions
        public override string[] GetImportSupportedFileExtensions() => new string[] { ".sldprt", ".sldasm" };

        public override string GetPopularName() => "SolidWorks";
        #endregion

        #region Accessors
        public sealed override int ReadBit => 55480;
        public sealed override int WriteBit => 55480;

        public override FormatId Id => FormatIds.SolidWorksFileFormat;
        #endregion

        protected override ICoreApplicationSettings CreateImportPreferences() => new SolidWorksFileFormatImportPreferences();
    }

    /// <summary>
    /// Adds no settings of its own; all options are inherited.
    /// </summary>
    public class SolidWorksFileFormatImportPreferences : CadFileFormatImportPreferencesWithNonParasolidOptions
    {
    }
}
