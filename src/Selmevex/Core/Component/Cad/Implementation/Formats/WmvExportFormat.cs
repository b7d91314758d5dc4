/*
 * Exports each animation of the document's product to its own WMV file next to the chosen path.
 * OnWriteDocument first checks the license, that at least one animation exists, and that the path
 * has a directory and file name, returning a failed result at the first problem. It then clamps
 * the frame rate and sizes the progress tracker by total frames. One image generator renders every
 * animation, each into a WmvFileWriter of its own. GetFileName bounds each name's length and
 * passes it through SanitizeViewName with one dictionary shared across the export. Any exception
 * becomes a failed result carrying the exception text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Component.Cad.Prc;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  /// <summary>
  /// Format for exporting WMV movies
  /// </summary>
  /// <remarks>
  /// This class exports a series of images to separate WMV files (one for each animation).
  /// </remarks>
  public class WmvExportFormat : CadFileFormat
  {
    public override FormatId Id
    {
      get { return FormatIds.WmvFileFormat; }
    }

    /// <summary>
    /// Gets a value indicating whether this format can be read. 
    /// </summary>
    public sealed override int ReadBit
    {
      get { return (1 << 9); }
    }

    /// <summary>
    /// Gets a value indicating whether this format can be written. 
    /// </summary>
    public sealed override int WriteBit
    {
      get { return (1 << 9); }
    }

    /// <summary>
    /// Gets a flag telling the system which file extensions this format supports for loading and saving. 
    /// </summary>
    public override string[] GetExportSupportedFileExtensions()
    {
      return new[] { ".wmv" };
    }

    public override string GetPopularName()
    {
      return "WMV Video File";
    }

    protected override ICoreApplicationSettings CreateExportPreferences()
    {
      return new WmvExportPreferences();
    }

    /// <summary>
    /// All formats are organised into a send category (for file wizard/chooser and more).
    /// </summary>
    public override uint GetFormatGroupType()
    {
      return (1 << 4);
    }

    protected override IOutputArgs OnWriteDocument(string specifiedFileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId, ProgressTracker progressTracker, out string documentId)
    {
      // No document id is produced by this format on any path.
      documentId = null;

      IOutputArgs outputArgs = new CoreOutputArgs { Success = true };

      if (!this.WriteLicensed)
      {
        outputArgs.Success = false;
        outputArgs.ErrorMessage = "Required license to write animations could not be obtained.";
        return outputArgs;
      }

      var product = cadDocument.GetProduct();
      // Returns before any file or generator is created, so nothing is written.
      if (product.AnimationCount == 0)
      {
        outputArgs.Success = false;
        outputArgs.ErrorMessage = "No animations will be exported since no animations exist in the project.";
        return outputArgs;
      }

      var preferences = (WmvExportPreferences)exportPreferences;

      var fileDirectory = Path.GetDirectoryName(specifiedFileName);
      // Path.GetDirectoryName returns null for a root path or a null input.
      if (fileDirectory == null)
      {
        outputArgs.Success = false;
        outputArgs.ErrorMessage = "No directory name found.";
        return outputArgs;
      }

      var fileNameWithoutExt = Path.GetFileNameWithoutExtension(specifiedFileName);
      if (fileNameWithoutExt == null)
      {
        outputArgs.Success = false;
        outputArgs.ErrorMessage = "No file name found.";
        return outputArgs;
      }

      int frameRate = preferences.FrameRate;
      if (frameRate <= 0) // Unexpected, but just for sanity.
        frameRate = 1;

      // One dictionary for the whole export, so SanitizeViewName sees every name already produced
      // for earlier animations.
      var sanitizedAnimationNames = new Dictionary<string, bool>();
      try
      {
        var animations = product.Animations;

        // Sums every frame's Time over all animations; at 30 fps and 2.5 seconds in total, the
        // tracker expects (long)(30 * 2.5) = 75 items.
        var totalTime = animations.Sum(a => a.Sum(f => f.Time));
        progressTracker.Init((long)(frameRate * totalTime));

        progressTracker.SetStatus("Preparing for animation export...");

        // Setting FrameWritten to FinishedItem makes the generator advance progress once per frame
        // it writes.
        using (var generator = new ViewImageGenerator(
            initializeObjectModel: true,
            preferredImageWidth: preferences.Width,
            preferredImageHeight: preferences.Height,
            sceneBackgroundColor: preferences.SceneBackgroundColor,
            textureAtlasColor: System.Drawing.Color.LightSkyBlue,
            commitToMesh: false, cadDocument: cadDocument)
            { FrameWritten = progressTracker.FinishedItem })
        {
          foreach (var animation in animations)
          {
            var fileName = GetFileName(fileNameWithoutExt, animation, sanitizedAnimationNames, fileDirectory);
            progressTracker.SetStatus($"Writing file {fileName} for animation {animation.Name}");

            // Each writer is disposed when its animation finishes, so each file is closed before
            // the next one starts.
            using (var fileWriter = new WmvFileWriter((uint)preferences.Width, (uint)preferences.Height, (uint)frameRate, fileName))
            {
              generator.GenerateImagesForAnimationSequence(animation, frameRate, fileWriter);
            }
          }
        }
      }
      catch (Exception e)
      {
        outputArgs.Success = false;
        // The {0} placeholder takes the whole exception text, stack trace included; files already
        // written are not removed here.
        outputArgs.ErrorMessage = string.Format(CultureInfo.CurrentCulture, "Exception during animation generation : {0}", e);
      }

      return outputArgs;
    }

    const int MaxAllowedPathLength = 240; // FileDialogs start to show problems around 248 currently. Using 240 as an extra buffer.

    static string GetFileName(string baseFileName, IEvaluatedAnimationSequence animation, Dictionary<string, bool> sanitizedAnimationNames, string directoryName)
    {
      // The budget is 240 less the base name and directory lengths, never below 1. With a
      // 200-character directory and a 30-character base, it is 10, so "Exploded View Sequence"
      // becomes "Exploded V" before sanitizing.
      var allowedLength = MaxAllowedPathLength - (baseFileName.Length + directoryName.Length);
      if (allowedLength < 1)
        allowedLength = 1;
      // Trimmed first so spaces at either end don't use up the length budget.
      var animationName = animation.Name.Trim();
      var trimmedLength = animationName.Length < allowedLength ? animationName.Length : allowedLength;
      var animationFileName = CoreFileUtility.SanitizeViewName(sanitizedAnimationNames, animationName.Substring(0, trimmedLength));
      // Gives "<base>-<animation>.wmv" in the target directory, formatted with the invariant
      // culture.
      return Path.Combine(directoryName, string.Format(CultureInfo.InvariantCulture, "{0}-{1}.wmv", baseFileName, animationFileName));
    }
  }
}
