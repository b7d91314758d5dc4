/*
 * Registers the NX import format for .prt files and reads accepted files through the shared HOOPS
 * reader with the UG format code. Because the Creo format also claims .prt, OnCanHandleImportFile
 * accepts a file only when ProEngineerFileFormat.IsProE rejects it, so a .prt file whose first
 * line begins with #UGC is refused here and accepted by the Creo format's own check.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Kernel;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public class UnigraphicsFileFormat : InteropFormat
  {
    protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      return base.ReadHoopsFile(inFileName, EInteropFormats.UGFileFormat, cadDocument, importActionId);
    }

    public override string[] GetImportSupportedFileExtensions()
    {
      return new[] { ".prt" };
    }

    public override string GetPopularName()
    {
      return "NX";
    }

    public sealed override int ReadBit { get { return 55480; } }

    public sealed override int WriteBit { get { return 55480; } }

    public override FormatId Id
    {
      get { return FormatIds.UnigraphicsFileFormat; }
    }

    /// <summary>
    /// IsProE opens and reads the file, so this check can throw for a missing or locked file
    /// instead of returning false.
    /// </summary>
    protected override bool OnCanHandleImportFile(string fileName)
    {
      // Both UG and ProE use the same file extension (.prt).
      // Because of that we need a method to see if the file is of a particular type.
      return (!ProEngineerFileFormat.IsProE(fileName));
    }

    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new UnigraphicsFileFormatImportPreferences();
    }
  }

  public class UnigraphicsFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
  {
  }
}
