/*
 * Registers the Creo Parametric import format: it claims files matching .prt*, .asm*, .xpr* and
 * .xas*, accepts only those whose first line starts with #UGC, and hands the chosen file to the
 * shared HOOPS reader. IsProE is also used by the NX format, which shares the .prt extension, to
 * refuse these files.
 */
using Selmevex.Core.Component.Cad.Implementation.FormatUtility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System;
using System.IO;
using Selmevex.Core.Framework.Kernel;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public class ProEngineerFileFormat : InteropFormat
  {
    public override FormatId Id
    {
      get { return FormatIds.ProEngineerFileFormat; }
    }

    protected override IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      // Swaps the given path for the one GetLatestProEVersion picks using the supported extension
      // patterns, then reads that file instead of the original.
      string convertible = FormatHelpers.GetLatestProEVersion(fileName, GetImportSupportedFileExtensions());
      return base.ReadHoopsFile(convertible, EInteropFormats.PROEFileFormat, cadDocument, importActionId);
    }

    public override string[] GetImportSupportedFileExtensions()
    {
      return new[] { ".prt*", ".asm*", ".xpr*", ".xas*" };
    }

    public override string GetPopularName()
    {
      return "Creo Parametric";
    }

    public sealed override int ReadBit { get { return 55480; } }

    public sealed override int WriteBit { get { return 55480; } }

    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new ProEngineerFileFormatImportPreferences();
    }

    protected override Boolean OnCanHandleImportFile(String fileName)
    {
      return IsProE(fileName);
    }

    /// <summary>
    /// Determines whether the specified file is a ProE File.
    /// </summary>
    /// <param name="fileName"></param>
    /// <returns></returns>
    /// <remarks>
    /// Makes a fairly naive assumption that a PROE File is one with a first line of '#UGC'
    /// </remarks>
    public static Boolean IsProE(String fileName)
    {
      Boolean isProE = false;

      // File.OpenText throws if the file is missing or unreadable, and nothing here catches it, so
      // the exception reaches whoever called OnCanHandleImportFile.
      using (TextReader reader = File.OpenText(fileName))
      {
        String line = reader.ReadLine();
        reader.Close();
        // An empty file, where ReadLine returns null, or a first line shorter than four characters
        // is reported as not a Creo file.
        if (line != null)
        {
          if (line.Length > 3)
          {
            // Compares the first four characters case-sensitively; for example "#UGC V1" matches,
            // while "#ugc" or " #UGC" does not.
            isProE = (line[0] == '#') && (line[1] == 'U') && (line[2] == 'G') && (line[3] == 'C');
          }
        }
      }
      return isProE;
    }
  }

  /// <summary>
  /// Adds no members; CreateImportPreferences returns a new instance of it on each call.
  /// </summary>
  public class ProEngineerFileFormatImportPreferences : CadFileFormatNonParasolidPreferencesWithHoopsTessellation
  {
  }
}
