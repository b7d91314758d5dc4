/*
 * Registers the STEP import format for .step and .stp files, passing each file straight to the
 * shared HOOPS reader with the STEP format code. Its WriteBit is zero, whereas the other HOOPS
 * formats here return the same nonzero value for both ReadBit and WriteBit.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Kernel;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public class StepFileFormat : InteropFormat
  {
    public override FormatId Id
    {
      get { return FormatIds.StepFileFormat; }
    }

    protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      // The file name goes to the reader unchanged; unlike the Creo format, no alternative version
      // of the file is looked up.
      return base.ReadHoopsFile(inFileName, EInteropFormats.STEPFileFormat, cadDocument, importActionId);
    }

    public override string[] GetImportSupportedFileExtensions()
    {
      return new[] { ".step", ".stp" };
    }

    public override string GetPopularName()
    {
      return "STEP";
    }

    public sealed override int ReadBit { get { return 55480; } }

    public sealed override int WriteBit { get { return 0; } }

    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new StepFileFormatImportPreferences();
    }
  }
}
