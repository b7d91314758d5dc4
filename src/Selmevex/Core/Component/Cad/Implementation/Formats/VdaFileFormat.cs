/*
 * Registers the VDA import format for .vda files, forwarding each read to the shared HOOPS reader
 * with the VDA format code and supplying non-Parasolid import preferences with HOOPS tessellation.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public class VdaFileFormat : InteropFormat
  {
    public override FormatId Id
    {
      get { return FormatIds.VdaFileFormat; }
    }

    protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      // The file name is passed through unchanged, and only the format code distinguishes this
      // reader call from the other HOOPS formats.
      return base.ReadHoopsFile(inFileName, EInteropFormats.VDAFileFormat, cadDocument, importActionId);
    }

    public override string[] GetImportSupportedFileExtensions()
    {
      return new[] { ".vda" };
    }

    public override string GetPopularName()
    {
      return "VDA";
    }

    public sealed override int ReadBit { get { return 55480; } }

    public sealed override int WriteBit { get { return 55480; } }

    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new VdaFileFormatImportPreferences();
    }
  }

  /// <summary>
  /// Adds no members; CreateImportPreferences returns a new instance of it on each call.
  /// </summary>
  public class VdaFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
  {
  }
}
