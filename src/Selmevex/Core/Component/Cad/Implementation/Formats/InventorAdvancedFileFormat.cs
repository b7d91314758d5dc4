/*
 * Imports an Inventor part or assembly file into a CAD document by driving a running or newly
 * started Inventor application over COM. OnReadDocument lets one import run at a time through a
 * named mutex, opens the file inside an Inventor transaction that is aborted at the end, and hands
 * the document to BuildFromPartDocument or BuildFromAssemblyDocument. The build pass recurses
 * through occurrences and creates parts (tessellated meshes with numbered faces), assemblies,
 * instances, GD&T annotations and supplemental geometry, recording them in static dictionaries
 * keyed by component and face keys. A second pass activates each design view representation and
 * fills a named view with the bodies, annotations and color overrides visible in it, finding them
 * through the same dictionaries, so the build pass must finish first. COM objects are released
 * explicitly, and optional newer Inventor APIs are switched off for later calls once the version
 * check or a failure shows they are unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Primitives;
using Selmevex.Core.Framework.Primitives.Mesh;
using Selmevex.Core.Framework.TranslationLogging;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Inventor;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
  public partial class InventorAdvancedFileFormat : CadFileFormat
  {
    /// <summary>
    /// Multiplier applied to positions and camera extents read from Inventor, but not to normals or
    /// unit vectors. For example, a coordinate of 250 becomes 2.5 and a camera height of 200
    /// becomes 2.0 before it is halved.
    /// </summary>
    private const float ScaleFactor = 0.01f;           // Inventor uses cm for distances, we want mm
    /// <summary>
    /// Chord tolerance passed to CurveEvaluator.GetStrokes when sketch curves become line strips.
    /// It is given in Inventor's own units, because ScaleFactor is applied only to the stroke
    /// points that come back.
    /// </summary>
    private const double CurveTolerance = 0.0010d;         // 1 micron

    /// <summary>
    /// Cast from the settings passed to OnReadDocument. The build methods read it for the facet
    /// tolerance, the default part color, whether to reuse existing meshes, and the supplemental
    /// geometry scope.
    /// </summary>
    private InventorAdvancedFileFormatImportPreferences preferences;

    // For open a part/assembly file
    public int InventorVersion;

    /// <summary>
    /// Registries keyed by ComponentKey text. A key that is already present means the part or
    /// assembly was built earlier in this read, so it is reused instead of rebuilt. Being static,
    /// they are shared by every instance of the class, and OnReadDocument empties them when each
    /// read begins.
    /// </summary>
    private static readonly Dictionary<string, ICadPart> importedParts = new Dictionary<string, ICadPart>();
    private static readonly Dictionary<string, ICadAssembly> importedAssemblies = new Dictionary<string, ICadAssembly>();

    /// <summary>
    /// Maps each Inventor annotation handled in the build pass to the GD&amp;T entities created for
    /// it, of which a composite can have several. The view pass looks annotations up here, and
    /// AnnotationExists skips any annotation that was never processed.
    /// </summary>
    private static readonly Dictionary<ModelAnnotation, List<ICadGdtAnnotation>> annotationsDictionary = new Dictionary<ModelAnnotation, List<ICadGdtAnnotation>>();
    /// <summary>
    /// Placement matrix of each part whose mesh was tessellated from an occurrence's own bodies,
    /// keyed by the part key. GetSubOccurrenceMatrix4x4 multiplies by its inverse so the placement
    /// is not applied a second time by the instance transform.
    /// </summary>
    private static readonly Dictionary<string, Matrix4x4> partMeshPlacementMatrices = new Dictionary<string, Matrix4x4>();
    /// <summary>
    /// Incremented for each flexible assembly occurrence met. Each one therefore gets a distinct
    /// key suffix and its own assembly entity. It starts at 1.
    /// </summary>
    private static int flexibleAssemblyCounter = 1;
    /// <summary>
    /// Face registry mapping partKey.bodyName.transientKey to the face pid given during
    /// tessellation. Annotation intents use it to resolve an Inventor face back to the matching
    /// mesh face.
    /// </summary>
    private static readonly Dictionary<string, int> refKeyDict = new Dictionary<string, int>();

    /// <summary>
    /// Definition of the opened document itself. The IsTopLevel overloads compare against these to
    /// decide behavior reserved for the top level, such as EntireModel supplemental geometry and
    /// general notes.
    /// </summary>
    private PartComponentDefinition topLevelPartDefn;
    private AssemblyComponentDefinition topLevelAssyDefn;

    /// <summary>
    /// Assigned when a read starts and used by both static and instance helpers. It points at the
    /// translation logger of the current read.
    /// </summary>
    private static IDisposableLogger logger;

    // Need the user's camera which will frame the entire assembly if we import with camera. If we import without camera, we will generate a bogus camera / view.
    private static Camera saveMasterCamera;
    /// <summary>
    /// Eye, target and up vector of the active view's camera, captured before any design view is
    /// activated. RestoreCamera writes them back after processing.
    /// </summary>
    private static Point saveEye;
    private static Point saveTarget;
    private static UnitVector saveUpVector;
    /// <summary>
    /// Fallback camera for annotation display geometry when neither a design view nor a document
    /// view supplies one. A new one is created for each read.
    /// </summary>
    private static Camera transientCamera;

    /// <summary>
    /// Non-transient design view representations of the opened document. They are walked once to
    /// build named views and again, per annotation, to find a camera that shows that annotation.
    /// </summary>
    private DesignViewRepresentation[] allValidTopLevelDesignViewRepresentations;
    private Views allDocumentViews;

    private Inventor.Application inventorApp;
    /// <summary>
    /// Null when a part document was opened. In that case the IsVisible overloads skip the
    /// assembly-level visibility switches.
    /// </summary>
    private AssemblyDocument assemblyDocument;

    /// <summary>
    /// Feature switches for Inventor APIs that may be unavailable. useOccurrenceGraphics is set
    /// from the version alone; the other flags are also switched off by their first exception,
    /// after which the older code path is used for later calls.
    /// </summary>
    private bool useNewFaceColorApi = true;
    private bool useNewPropertyInfoApi = true;
    private bool useNewAssemblyModelAnnotationsApi = true;
    private bool useNewComponentAnnotations3DApi = true;
    private bool useOccurrencePropertySetApi = true;
    private bool useOccurrenceGraphics = true;

    /// <summary>
    /// COM entry points used by FindInventorInRot to search the running object table and to read
    /// moniker display names.
    /// </summary>
    [DllImport("ole32.dll")]
    private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

    [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
    private static extern int CreateItemMoniker([MarshalAs(UnmanagedType.LPWStr)] string lpszDelim, [MarshalAs(UnmanagedType.LPWStr)] string lpszItem, out IMoniker ppmk);

    [DllImport("ole32.dll")]
    public static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);

    public InventorAdvancedFileFormat()
    {
      this.topLevelPartDefn = null;
    }

    /// <summary>
    /// Runs one complete import. The Inventor application that is found or started stays in
    /// inventorApp for the whole read. bStartedHere records whether this call created it, which
    /// decides whether it is quit at the end. On success the method returns the output of
    /// StartInventor; a failed start or a failed open returns its own failure output instead.
    /// </summary>
    protected override IOutputArgs OnReadDocument(string inFileName, ICadDocument cadDocument, int importActionId, ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
    {
      // These two API switches get a fresh try on every read, because an earlier read on this
      // instance may have turned them off after an exception.
      this.useNewPropertyInfoApi = true;
      this.useNewAssemblyModelAnnotationsApi = true;

      // The read fails immediately without the read license, before the mutex is taken or Inventor
      // is touched.
      if (!this.ReadLicensed)
      {
        return new CoreOutputArgs
        {
          Success = false,
          ErrorMessage = "Required license to read Inventor files could not be obtained.",
        };
      }

      // Only one instance of this at a time because we don't handle properly yet. Wait a few seconds and then give up.
      using (Mutex mutex = new Mutex(false, @"Selmevex InventorAdvancedFileFormat Lock"))
      {
        // An AbandonedMutexException means the previous owner ended without releasing the mutex.
        // The wait still grants ownership to this thread, so the exception is swallowed and the
        // import continues as the owner.
        try
        {
          // The named system mutex lets only one import drive Inventor at a time, across
          // processes. A second caller waits up to 3 seconds and then returns a failure without
          // entering the try/finally that releases the mutex.
          if (!mutex.WaitOne(TimeSpan.FromSeconds(3), false))
          {
            return new CoreOutputArgs
            {
              Success = false,
              ErrorMessage = "Advanced Format instance already running. Could not obtain license.",
            };
          }
        }
        catch (AbandonedMutexException)
        {
        }

        // The lock is owned by this thread until it is released: disposing the mutex does not
        // release it.
        try
        {
          // True when this process was launched by Inventor. It makes StartInventor search the
          // running object table first, and it prevents the process kill below.
          bool calledFromInventor = CoreWrapperCommandLine.IsParentProcessNamedInventor();

          // If our wrapper is running silently to execute a publish, we need to forcefully kill Inventor which ignores the SIGKILL sent on shutdown.
          // Do not do this if Core is being used directly by a user, or being run on Inventor's process space.
          if (!calledFromInventor && ApplicationInfo.IsInstall() && ApplicationInfo.IsServer())
          {
            // Inventor processes matched by IsAutodeskInventorProcess are killed before Inventor
            // is looked up, but only on a server install when this process was not launched by
            // Inventor.
            KillAllInventorProcesses();
          }

          // Four progress steps in total; FinishedItem is called once after Inventor starts, once
          // after the open, once after Inventor is released, and once at completion.
          progressTracker.Init(4);
          progressTracker.SetStatus("Initializing...");

          // The full path is used for the existence check, for the model state suffix and for
          // Open.
          string outputFileName_ = System.IO.Path.GetFullPath(inFileName);

          if (!System.IO.File.Exists(outputFileName_))
          {
            return new CoreCommandOutputArgs
            {
              Success = false,
              ErrorMessage = "File does not exist: " + outputFileName_,
            };
          }

          // This cast throws InvalidCastException if the caller passes settings of another type;
          // CreateImportPreferences produces the expected type.
          this.preferences = (InventorAdvancedFileFormatImportPreferences)importPreferences;

          ImportExportReport importReport = cadDocument.GetOrCreateImportExportReport(importActionId);

          // The logger writes debug output and copies informational messages into the import
          // report for this action. It is disposed when the read ends, including on an early
          // return.
          using (IDisposableLogger translationLogger = new TranslationLoggerBuilder()
          .Debug(LogLevel.Debug)
          .Report(LogLevel.Information, importReport)
          .Build())
          {
            // The static logger refers to this read's logger from here on, so static helpers such
            // as GetGdtType log into the same report.
            logger = translationLogger;

            logger.Log(LogLevel.Information, "Advanced MBD translation started");

            IOutputArgs outputArgs;
            // On success inventorApp holds the application. bStartedHere is true only when this
            // call created a new Inventor instance rather than attaching to one.
            outputArgs = StartInventor(calledFromInventor, out this.inventorApp, out bool bStartedHere);

            if (!outputArgs.Success)
            {
              return outputArgs;
            }

            // A model state is selected by appending its name in angle brackets to the path given
            // to Open; for example, Bracket.ipt with model state Heavy becomes Bracket.ipt<Heavy>.
            // GetComponentName strips such a suffix from referenced names.
            if (!String.IsNullOrWhiteSpace(preferences.ModelState))
            {
              outputFileName_ = outputFileName_ + "<" + preferences.ModelState + ">";
            }

            progressTracker.FinishedItem();

            progressTracker.SetStatus("Reading " + outputFileName_);

            // The display version is logged so the report shows which Inventor build did the
            // translation.
            string strVersion = this.inventorApp.SoftwareVersion.DisplayVersion;

            logger.Log(LogLevel.Information, "Using Inventor " + strVersion);

            // The year is taken from the first four characters of DisplayVersion; for example,
            // 2022.1 gives 2022. int.Parse throws if those characters are not digits.
            this.InventorVersion = int.Parse(strVersion.Substring(0, 4));

            // Direct color value API
            this.useNewFaceColorApi = (this.InventorVersion >= 2018);
            // From 2022 on, occurrence property sets are read and part occurrences are tessellated
            // from the occurrence's own bodies; older versions use the part definition.
            this.useOccurrencePropertySetApi = (this.InventorVersion >= 2022);
            this.useOccurrenceGraphics = (this.InventorVersion >= 2022);

            FileOptions fileOptions = this.inventorApp.FileOptions;
            FileOpenOptions fileOpenOptions = fileOptions.FileOpenOptions;
            Inventor.Documents invDocs = this.inventorApp.Documents;

            // Holds the option values in place before this read, so they can be put back after the
            // open whether it succeeds or fails.
            SkipUnresolvedFilesSettings skipSettings = null;

            object o;  // Document
            try
            {
              // Unresolved references are skipped so Open does not stop on missing files. The
              // returned object holds the previous values.
              skipSettings = SetSkipUnresolvedFiles(fileOpenOptions, new SkipUnresolvedFilesSettings(true, true, true));

              bool openInventorApp =
              false; // Not used at all by Inventor API. InventorApp is referenced in some documentation, forcing a visible Inventor instance can be unpredictable.

              // openInventorApp is passed as the visibility argument of Documents.Open.
              o = invDocs.Open(outputFileName_, openInventorApp);
            }
            catch (Exception ex)
            {
              // skipSettings is still null if SetSkipUnresolvedFiles itself threw, and then there
              // is nothing to restore.
              if (skipSettings != null)
              {
                SetSkipUnresolvedFiles(fileOpenOptions, skipSettings);
              }

              // The message combines the exception text with the application caption and the path
              // that failed to open.
              var openFailed = new CoreCommandOutputArgs
              {
                Success = false,
                ErrorMessage = ex.Message + "\n" + this.inventorApp.Caption + " cannot open file: " + outputFileName_,
              };
              // An application this import started is quit, as at the end of a read.
              if (bStartedHere)
              {
                this.inventorApp.Quit();
              }
              // The application reference is released on this failure path as well, whether or not
              // it was quit.
              ReleaseComObject(this.inventorApp);
              return openFailed;
            }

            progressTracker.FinishedItem();

            progressTracker.SetStatus("Processing document...");

            // Instances for the opened document are added under the product's root assembly, so it
            // is created first if it is absent.
            if (cadDocument.GetProduct().RootAssembly == null)
            {
              cadDocument.GetProduct().CreateRootAssembly();
            }

            // The part and assembly registries are emptied per read, so keys from an earlier read
            // cannot resolve to entities of another document.
            importedParts.Clear();
            importedAssemblies.Clear();

            // Holds whether screen updating was on at the start. When it was, updating is switched
            // off for the traversal and switched back on in the finally block.
            bool startedScreenUpdatesDisabled = this.inventorApp.ScreenUpdating;

            // Changes made to the document during processing happen inside this transaction. It is
            // aborted in the finally block, so those changes are undone rather than committed.
            Transaction invTx = this.inventorApp.TransactionManager.StartTransaction((_Document)o, "3D PDF Export");
            try
            {
              // Camera of the active view, or null when Inventor has no active view. Its values
              // are saved before design views are activated and restored afterwards.
              Camera camera = this.inventorApp.ActiveView?.Camera;

              // Makes FindOccurrenceByKey much faster on larger models (over 30 seconds to under 4 seconds on a large model)
              // NOTE: Also causes iMate Inventor window to be pushed behind the data exchange window.
              if (startedScreenUpdatesDisabled)
              {
                this.inventorApp.ScreenUpdating = false;
              }

              // The as-casts decide the document kind; a document that is neither an assembly nor
              // a part ends in the exception below.
              this.assemblyDocument = o as AssemblyDocument;
              if (this.assemblyDocument != null)
              {
                // This must run before the build, because it stores the design view list and
                // cameras that annotation rendering and the view pass read.
                SaveDocumentViewsCurrentCameraAndValidDesignViewRepresentations(
                camera,
                this.assemblyDocument.Views,
                this.assemblyDocument.ComponentDefinition.RepresentationsManager);

                BuildFromAssemblyDocument(this.assemblyDocument, cadDocument, importActionId);

                ReleaseComObject(this.assemblyDocument);
              }
              else
              {
                PartDocument partDoc = o as PartDocument;

                if (partDoc != null)
                {
                  SaveDocumentViewsCurrentCameraAndValidDesignViewRepresentations(
                  camera,
                  partDoc.Views,
                  partDoc.ComponentDefinition.RepresentationsManager);

                  BuildFromPartDocument(partDoc, cadDocument, importActionId);

                  ReleaseComObject(partDoc);
                }
                else
                {
                  // The open options are restored before the throw because the restore after this
                  // try block is not reached on that path.
                  SetSkipUnresolvedFiles(fileOpenOptions, skipSettings);

                  throw new Exception("Unexpected Inventor document type");
                }
              }

              // Writes the saved eye, target and up vector back into the camera taken above, then
              // releases the saved objects.
              RestoreCamera(ref camera);
            }
            finally
            {
              if (startedScreenUpdatesDisabled)
              {
                this.inventorApp.ScreenUpdating = true;
              }

              // Aborting instead of committing rolls back the document changes made during
              // processing, such as design view activations.
              invTx.Abort();
              ReleaseComObject(invTx);
            }

            // Puts back the skip options that were in place before this read.
            SetSkipUnresolvedFiles(fileOpenOptions, skipSettings);

            ReleaseComObject(invDocs);
            ReleaseComObject(fileOpenOptions);
            ReleaseComObject(fileOptions);

            // The top-level definitions are released and cleared, so IsTopLevel on this instance
            // cannot match them in a later read.
            if (this.topLevelPartDefn != null)
            {
              ReleaseComObject(this.topLevelPartDefn);
              this.topLevelPartDefn = null;
            }

            if (this.topLevelAssyDefn != null)
            {
              ReleaseComObject(this.topLevelAssyDefn);
              this.topLevelAssyDefn = null;
            }

            // The annotation keys are Inventor COM objects held since the build pass; they are
            // released here before the dictionary is emptied.
            foreach (KeyValuePair<ModelAnnotation, List<ICadGdtAnnotation>> kvpair in annotationsDictionary)
            {
              ReleaseComObject(kvpair.Key);
            }

            annotationsDictionary.Clear();
            this.ClearDictionaries();
            ReleaseComObject(o);

            // Program can crash, perhaps due to RX implementing some event hooks when Inventor is started. Killing Inventor here is much cleaner.
            if (bStartedHere)
            {
              // Only an instance this read started is quit. An instance that was already running,
              // or the hosting Inventor, is left open.
              this.inventorApp.Quit();

              // We need Inventor to fully exit before .Net object instances continue being released to avoid random crashes.
              if (!ProcessUtility.WaitForProcessesToExit(ProcessUtility.IsAutodeskInventorProcess, 30000))
              {
                logger.Log(LogLevel.Warning, "Timeout exceeded while waiting for inventor process to exit");
              }
            }

            ReleaseComObject(this.inventorApp);

            progressTracker.FinishedItem();

            progressTracker.SetStatus("Completing import...");

            // Occurrence tree and default view are finalized on the product after Inventor has
            // been released, so these steps use only data already imported.
            cadDocument.GetProduct().RebuildOccurrenceTree();
            cadDocument.GetProduct().AutoAssignDefaultView();

            logger.Log(LogLevel.Information, "Advanced MBD translation ended");

            progressTracker.FinishedItem();

            return outputArgs;
          }
        }
        finally
        {
          // Released in finally so that an exception during the read cannot leave the mutex owned
          // by this thread.
          mutex.ReleaseMutex();
        }
      }
    }

    /// <summary>
    /// Applies newValue to the three skip options and returns the values that were set before. The
    /// caller passes that result back later to restore the options.
    /// </summary>
    private static SkipUnresolvedFilesSettings SetSkipUnresolvedFiles(FileOpenOptions fileOpenOptions, SkipUnresolvedFilesSettings newValue)
    {
      SkipUnresolvedFilesSettings prevValue = new SkipUnresolvedFilesSettings(
      fileOpenOptions.SkipAllUnresolvedFilesInAssembly,
      fileOpenOptions.SkipAllUnresolvedFilesInDrawing,
      fileOpenOptions.SkipAllUnresolvedFilesInPart);

      fileOpenOptions.SkipAllUnresolvedFilesInAssembly = newValue.Assembly;
      fileOpenOptions.SkipAllUnresolvedFilesInDrawing = newValue.Drawing;
      fileOpenOptions.SkipAllUnresolvedFilesInPart = newValue.Part;

      return prevValue;
    }

    /// <summary>
    /// Immutable snapshot of the three skip-unresolved options, in the assembly, drawing, part
    /// order that SetSkipUnresolvedFiles reads and writes.
    /// </summary>
    private class SkipUnresolvedFilesSettings
    {
      public SkipUnresolvedFilesSettings(bool assembly, bool drawing, bool part)
      {
        this.Assembly = assembly;
        this.Drawing = drawing;
        this.Part = part;
      }

      public bool Assembly { get; }

      public bool Drawing { get; }

      public bool Part { get; }
    }

    /// <summary>
    /// Empties the annotation, face-key and placement registries. The part and assembly registries
    /// are cleared at the start of a read instead.
    /// </summary>
    private void ClearDictionaries()
    {
      annotationsDictionary.Clear();
      refKeyDict.Clear();
      partMeshPlacementMatrices.Clear();
    }

    private static void KillAllInventorProcesses()
    {
      ProcessUtility.KillProcesses(ProcessUtility.GetProcesses(ProcessUtility.IsAutodeskInventorProcess));
    }

    /// <summary>
    /// FinalReleaseComObject drops the wrapper's whole reference count, so the object must not be
    /// used through any other variable afterwards. A null argument is ignored.
    /// </summary>
    private static void ReleaseComObject(object o)
    {
      if (o != null)
      {
        Marshal.FinalReleaseComObject(o);
      }
    }

    public override string[] GetImportSupportedFileExtensions()
    {
      return new string[]
      {
      ".ipt", ".iam",
      };
    }

    public override string GetPopularName()
    {
      return "Autodesk Inventor Advanced MBD";
    }

    /// <summary>
    /// Returns 0 for an authorized caller and 1 &lt;&lt; 15, which is 32768, for any other caller.
    /// </summary>
    public sealed override int ReadBit
    {
      get
      {
        // Inventor format generates external EXE requring SBL. Disabled for users. Internal apps that call Core directly still allow it to behave as it did previously.
        return CoreWrapperCommandLine.IsAuthorizedCaller() ? 0 : 1 << 15;
      }
    }

    public sealed override int WriteBit => 1 << 15;

    public override FormatId Id => FormatIds.InventorAdvancedFileFormat;

    public static Camera OverrideCamera { get; set; }

    /// <summary>
    /// Treats Inventor as available when the Inventor.Application key exists under
    /// HKEY_CLASSES_ROOT. An exception while reading the registry is logged and gives false.
    /// </summary>
    public override bool IsReadyForUse()
    {
      try
      {
        using (RegistryKey iam = Registry.ClassesRoot.OpenSubKey("Inventor.Application"))
        {
          if (iam != null)
            return true;
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, ex.Message);
      }

      return false;
    }

    protected override ICoreApplicationSettings CreateImportPreferences()
    {
      return new InventorAdvancedFileFormatImportPreferences();
    }

    /// <summary>
    /// Camera of the first document view, or null when the document has no views.
    /// </summary>
    private Camera GetFirstCameraFromDocumentViews()
    {
      return allDocumentViews.Cast<View>().Select(docView => docView.Camera).FirstOrDefault();
    }

    /// <summary>
    /// Maps Inventor annotation object types to GdtType. Angular, radius, diameter and linear
    /// dimensions all become GdtTypeDimension. A composite becomes GdtTypeInValid, and an unlisted
    /// type is logged as a warning and also gives GdtTypeInValid.
    /// </summary>
    private static GdtType GetGdtType(ModelAnnotation annot)
    {
      switch (annot.Type)
      {
        case ObjectTypeEnum.kModelFeatureControlFrameObject:
          return GdtType.GdtTypeFeatureControlFrame;
        case ObjectTypeEnum.kModelLeaderNoteObject:
          return GdtType.GdtTypeLeaderNote;
        case ObjectTypeEnum.kAngularModelDimensionObject:
          return GdtType.GdtTypeDimension;
        case ObjectTypeEnum.kRadiusModelDimensionObject:
          return GdtType.GdtTypeDimension;
        case ObjectTypeEnum.kDiameterModelDimensionObject:
          return GdtType.GdtTypeDimension;
        case ObjectTypeEnum.kLinearModelDimensionObject:
          return GdtType.GdtTypeDimension;
        case ObjectTypeEnum.kModelDatumIdentifierObject:
          return GdtType.GdtTypeDatumIndicator;
        case ObjectTypeEnum.kModelHoleThreadNoteObject:
          return GdtType.GdtTypeHoleTable;
        case ObjectTypeEnum.kModelSurfaceTextureSymbolObject:
          return GdtType.GdtTypeSurfaceTableSymbol;
        case ObjectTypeEnum.kModelCompositeAnnotationObject:
          return GdtType.GdtTypeInValid;
        default:
          logger.Log(LogLevel.Warning, "Unexpected annotation type " + annot.Type.ToString());
          return GdtType.GdtTypeInValid;
      }
    }

    /// <summary>
    /// Creates the GD&amp;T entity on the component and adds it there. Its persistent id is built
    /// from GetAnnotName plus the GdtType, so the same annotation with the same reference key gets
    /// the same id.
    /// </summary>
    private static ICadGdtAnnotation CreateCadGdtAnnotation(ModelAnnotation annot, ICadDagComponent component)
    {
      GdtType gdtType = GetGdtType(annot);
      string uniquePid = MakePersistentIdForGdt(GetAnnotName(annot), gdtType);
      ICadGdtAnnotation gdt = component.CreateCadGdtAnnotation(uniquePid, gdtType);
      gdt.Name = SanitizeName(GetAnnotName(annot));
      gdt.PublishedName = SanitizeName(GetAnnotPublishedName(annot));

      component.AddGdt(gdt);

      return gdt;
    }

    /// <summary>
    /// Turns a null name into an empty string and returns any other name unchanged.
    /// </summary>
    private static string SanitizeName(string name)
    {
      return name ?? "";
    }

    /// <summary>
    /// For example, annotation name Note1-412 and a type whose integer value is 2 give Note1-412_2.
    /// </summary>
    private static string MakePersistentIdForGdt(string annotName, GdtType gdtType)
    {
      return annotName + "_" + ((int)gdtType);
    }

    /// <summary>
    /// Builds a product from a single part file. One part is created from the definition, one
    /// instance of it is placed under the root assembly, and then one named view is made per design
    /// view representation.
    /// </summary>
    private void BuildFromPartDocument(PartDocument partDoc, ICadDocument cadDocument, int importActionId)
    {
      UnitsTypeEnum units = partDoc.UnitsOfMeasure.LengthUnits;
      logger.Log(LogLevel.Information, "units " + units);

      PartComponentDefinition partDefn = partDoc.ComponentDefinition;
      this.topLevelPartDefn = partDefn;

      // The part's full file path becomes its key, which GetPartKey later returns when annotation
      // faces are resolved.
      ComponentKey partKey = this.GetComponentKeyFromPartDoc(partDoc);

      ICadPart part = this.FindOrCreatePart(cadDocument, importActionId, partDefn, partDoc.DisplayName, partKey, null, preferences);
      // No occurrence is passed above, so FindOrCreatePart tessellates from the definition and
      // stores no placement matrix. The instance gets a default-constructed matrix.
      CreateNewInstance(cadDocument, importActionId, cadDocument.GetProduct().RootAssembly, new Matrix4x4(), part, partDoc.DisplayName);

      this.ProcessPartDesignViewRepresentations(partDefn, part);
    }

    /// <summary>
    /// Transient design view representations are left out; the remaining ones are turned into
    /// views.
    /// </summary>
    private DesignViewRepresentation[] GetValidDesignViewRepresentations(RepresentationsManager representationsManager)
    {
      return representationsManager.DesignViewRepresentations.Cast<DesignViewRepresentation>()
      .Where(dvr => dvr.DesignViewType != DesignViewTypeEnum.kTransientDesignViewType)
      .ToArray();
    }

    private string GetNameOfActiveDesignViewRepresentation(RepresentationsManager representationsManager)
    {
      return representationsManager.ActiveDesignViewRepresentation.Name;
    }

    /// <summary>
    /// Activates the first stored representation whose name matches. Exceptions from Activate are
    /// swallowed, and a name with no match leaves the current representation active.
    /// </summary>
    private void ActivateNamedDesignViewRepresentation(string dvrName)
    {
      foreach (DesignViewRepresentation dvr in this.allValidTopLevelDesignViewRepresentations)
      {
        if (dvrName != dvr.Name)
        {
          continue;
        }

        try
        {
          dvr.Activate(); // Throws exception when switching back to original DVR if there are also VIEWS on the Master (though the DVR works fine in Inventor UI)
        }
        catch (Exception)
        {
        }

        break;
      }
    }

    /// <summary>
    /// For each stored representation, activates it, creates a named view, then adds visible
    /// bodies, annotations (when 3D annotations are shown), supplemental geometry and face color
    /// overrides. A failure in one representation is logged and the loop moves on. The
    /// representation active at the start is re-activated at the end.
    /// </summary>
    private void ProcessPartDesignViewRepresentations(PartComponentDefinition partDefn, ICadPart part)
    {
      string activeDvrName = this.GetNameOfActiveDesignViewRepresentation(partDefn.RepresentationsManager);
      logger.Log(LogLevel.Debug, "Num DesignViewRepresentations " + this.allValidTopLevelDesignViewRepresentations.Length);

      // The occurrence tree is rebuilt first so that part.Occurrences is populated; the annotation
      // step below uses its first entry.
      part.OwnerCadDoc.GetProduct().RebuildOccurrenceTree();

      int i = 0;
      foreach (DesignViewRepresentation dvr in this.allValidTopLevelDesignViewRepresentations)
      {
        i++;
        try
        {
          dvr.Activate();

          // Null when this is the master representation with no saved camera and there is more
          // than one representation; that representation is then skipped.
          INamedView view = this.CreateNewView(part, dvr, this.allValidTopLevelDesignViewRepresentations.Length);
          if (view == null)
          {
            continue;
          }

          // Populate entities
          this.AddVisibleBodiesFromDefinition(part, partDefn, view, null);

          if (((PartDocument)partDefn.Document).ObjectVisibility.Annotations3D)
          {
            this.ShowVisibleGdtAnnotations(partDefn.ModelAnnotations, view, part.Occurrences.First(), true);
          }

          this.AddVisibleSupplementalGeometryOnPart(view, partDefn, part, null);

          this.AddPerViewColorOverridesOnPart(view, partDefn, part);
        }
        catch (Exception ex)
        {
          logger.Log(LogLevel.Error, "Error " + ex.Message + " processing view: " + i);
        }
      }

      this.ActivateNamedDesignViewRepresentation(activeDvrName);
    }

    /// <summary>
    /// Adds per-face color overrides for visible solid bodies and for non-solid bodies of
    /// unsuppressed work surfaces. faceIndex runs across all bodies visited and becomes a pid
    /// through GetFacePidFromFaceIndex, the same numbering the mesh builders use.
    /// </summary>
    private void AddPerViewColorOverridesOnPart(INamedView view, PartComponentDefinition partDefn, ICadPart part)
    {
      int faceIndex = 0;

      SurfaceBodies surfaceBodies = partDefn.SurfaceBodies;
      foreach (SurfaceBody surfBody in surfaceBodies)
      {
        if (surfBody.Visible)
        {
          this.BodyAndFaceColorOverrides(view, surfBody, part, ref faceIndex);
        }

        ReleaseComObject(surfBody);
      }

      ReleaseComObject(surfaceBodies);

      WorkSurfaces workSurfaces = partDefn.WorkSurfaces;
      foreach (WorkSurface workSurf in workSurfaces)
      {
        if (!workSurf.Suppressed)
        {
          foreach (SurfaceBody workSurfBody in workSurf.SurfaceBodies)
          {
            {
              if (!workSurfBody.IsSolid) // SheetBody is a temporary hack. Inventor SheetBodies also return IsSolid TRUE!
              {
                this.BodyAndFaceColorOverrides(view, workSurfBody, part, ref faceIndex);
              }

              ReleaseComObject(workSurfBody);
            }
          }
        }

        ReleaseComObject(workSurfaces);
      }
    }

    /// <summary>
    /// The body color is chosen by precedence: the document override, then the body override, then
    /// the creating feature's override, with each later one replacing an earlier one. A face
    /// override then wins over the body color. When neither exists, the face gets no override. For
    /// example, with the document and the feature overridden and the face not, the feature's color
    /// is used.
    /// </summary>
    private void BodyAndFaceColorOverrides(INamedView view, SurfaceBody surfBody, ICadPart part, ref int faceIndex)
    {
      Color4f surfBodyColor = null;

      // First determine the body color if there is one:
      //   Part Document has an active override which flows to all created features.
      //   "Solid" body is defined on the feature.
      //   "WorkSurface" body is really a single face (you can't assign a transparency to a surface body with multiple faces. The top level feature is invisible.
      //       The User Color is on the surface body's ParentFeature.
      //   Deleted face uses the SurfaceBody appearance, but not the feature level overrides.
      PartDocument partDoc = (PartDocument)surfBody.ComponentDefinition.Document;
      if (partDoc.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
      {
        surfBodyColor = this.GetAppearanceColor(partDoc.ActiveAppearance);
      }

      if (surfBody.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
      {
        surfBodyColor = this.GetAppearanceColor(surfBody.Appearance);
      }

      if (surfBody.CreatedByFeature.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
      {
        surfBodyColor = this.GetAppearanceColor(surfBody.CreatedByFeature.Appearance);
      }

      // Next process per-face color overrides:
      foreach (Face face in surfBody.Faces)
      {
        Color4f faceColor = null;
        if (face.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
        {
          faceColor = this.GetAppearanceColor(face.Appearance);
        }

        Color4f finalColor = faceColor ?? surfBodyColor;
        if (finalColor != null)
        {
          // For example, faceIndex 4 gives pid 504. A pid that the part does not contain is logged
          // as a warning and skipped.
          int tid = this.GetFacePidFromFaceIndex(faceIndex);
          ICadFace cadFace = part.FindFaceByPid(tid);
          if (cadFace == null)
          {
            logger.Log(LogLevel.Warning, "Error FindFaceByPid " + tid.ToString());
          }
          else
          {
            EntityIdFingerprint fingerPrint = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(cadFace));

            view.AddColorOverride(fingerPrint, finalColor);
          }
        }

        // The index advances for every face, colored or not, so the numbering stays aligned with
        // the face pids.
        faceIndex++;
      }
    }

    /// <summary>
    /// Shows the assembly's own work planes, axes, points and sketches for every occurrence of the
    /// component. The collections are released after use.
    /// </summary>
    private void AddVisibleSupplementalGeometryOnAssembly(INamedView namedView, AssemblyComponentDefinition assyDefn, ICadDagComponent component)
    {
      WorkPlanes workPlanes = assyDefn.WorkPlanes;
      WorkAxes workAxes = assyDefn.WorkAxes;
      WorkPoints workPoints = assyDefn.WorkPoints;
      PlanarSketches sketches2D = assyDefn.Sketches;

      AddVisibleSupplementalGeometry(namedView, component, workPlanes, workAxes, workPoints, sketches2D, null, null);

      ReleaseComObject(workAxes);
      ReleaseComObject(workPlanes);
      ReleaseComObject(workPoints);
      ReleaseComObject(sketches2D);
    }

    /// <summary>
    /// Same as AddVisibleSupplementalGeometryOnAssembly, but the component is taken from an
    /// occurrence. Because no owner occurrence is passed, the geometry is still added for all
    /// occurrences of that component.
    /// </summary>
    private void ShowVisibleSupplementalGeometry(INamedView namedView, AssemblyComponentDefinition assyDefn, ICadComponentOccurrence acwOccurrence)
    {
      WorkPlanes workPlanes = assyDefn.WorkPlanes;
      WorkAxes workAxes = assyDefn.WorkAxes;
      WorkPoints workPoints = assyDefn.WorkPoints;
      PlanarSketches sketches2D = assyDefn.Sketches;

      AddVisibleSupplementalGeometry(namedView, acwOccurrence.DagComponent, workPlanes, workAxes, workPoints, sketches2D, null, null);

      ReleaseComObject(workAxes);
      ReleaseComObject(workPlanes);
      ReleaseComObject(workPoints);
      ReleaseComObject(sketches2D);
    }

    /// <summary>
    /// The IsVisible overloads combine the item's own visibility with the opened assembly's object
    /// visibility switches. With a part document open, only the item's own flag counts.
    /// </summary>
    private bool IsVisible(WorkPlane workPlane)
    {
      // If it was made invisible in the part or SG folder
      if (!workPlane.Visible)
      {
        return false;
      }

      // We don't have an assembly document. This typically happens when we emulate Part behavior for assembly geometries for GD&T inferencing purposes
      if (this.assemblyDocument == null)
      {
        return true;
      }

      // If it is an origin plane, determine if origin planes are enabled in the current view (or got disabled at the assembly level)
      if (workPlane.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.OriginWorkPlanes)
      {
        return false;
      }

      // If it is not an origin plane, determine if user work planes are enabled in the current view (or got disabled at the assembly level)
      if (!workPlane.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.UserWorkPlanes)
      {
        return false;
      }

      return true;
    }

    private bool IsVisible(WorkAxis workAxis)
    {
      // If it was made invisible in the part or SG folder
      if (!workAxis.Visible)
      {
        return false;
      }

      // We don't have an assembly document. This typically happens when we emulate Part behavior for assembly geometries for GD&T inferencing purposes
      if (this.assemblyDocument == null)
      {
        return true;
      }

      // If it is an origin axis, determine if origin axes are enabled in the current view (or got disabled at the assembly level)
      if (workAxis.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.OriginWorkAxes)
      {
        return false;
      }

      // If it is not an origin axis, determine if user work axes are enabled in the current view (or got disabled at the assembly level)
      if (!workAxis.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.UserWorkAxes)
      {
        return false;
      }

      return true;
    }

    private bool IsVisible(WorkPoint workPoint)
    {
      // If it was made invisible in the part or SG folder
      if (!workPoint.Visible)
      {
        return false;
      }

      // We don't have an assembly document. This typically happens when we emulate Part behavior for assembly geometries for GD&T inferencing purposes
      if (this.assemblyDocument == null)
      {
        return true;
      }

      // If it is an origin point, determine if origin points are enabled in the current view (or got disabled at the assembly level)
      if (workPoint.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.OriginWorkPoints)
      {
        return false;
      }

      // If it is not an origin point, determine if user work points are enabled in the current view (or got disabled at the assembly level)
      if (!workPoint.IsCoordinateSystemElement && !this.assemblyDocument.ObjectVisibility.UserWorkPoints)
      {
        return false;
      }

      return true;
    }

    private bool IsVisible(PlanarSketch sketch)
    {
      // If it was made invisible in the part or SG folder
      if (!sketch.Visible)
      {
        return false;
      }

      // We don't have an assembly document. This typically happens when we emulate Part behavior for assembly geometries for GD&T inferencing purposes
      if (this.assemblyDocument == null)
      {
        return true;
      }

      // Determine if sketches are enabled in the current view (or got disabled at the assembly level)
      if (!this.assemblyDocument.ObjectVisibility.Sketches)
      {
        return false;
      }

      return true;
    }

    private bool IsVisible(Sketch3D sketch)
    {
      // If it was made invisible in the part or SG folder
      if (!sketch.Visible)
      {
        return false;
      }

      // We don't have an assembly document. This typically happens when we emulate Part behavior for assembly geometries for GD&T inferencing purposes
      if (this.assemblyDocument == null)
      {
        return true;
      }

      // Determine if 3D sketches are enabled in the current view (or got disabled at the assembly level)
      if (!this.assemblyDocument.ObjectVisibility.Sketches3D)
      {
        return false;
      }

      return true;
    }

    private void AddVisibleSupplementalGeometryOnPart(INamedView namedView, PartComponentDefinition partDefn, ICadDagComponent component, ComponentOccurrence ownerOccurrence)
    {
      this.AddVisibleSupplementalGeometry(namedView, component, partDefn.WorkPlanes, partDefn.WorkAxes, partDefn.WorkPoints, partDefn.Sketches, partDefn.Sketches3D, ownerOccurrence);
    }

    /// <summary>
    /// Geometry is matched by name to supplemental geometry created in the build pass. An item that
    /// was not created, such as a construction item or one outside the import scope, finds nothing
    /// and is skipped. With ownerOccurrence the entities are tied to that one resolved occurrence;
    /// otherwise they are tied to every occurrence of the component.
    /// </summary>
    private void AddVisibleSupplementalGeometry(INamedView namedView, ICadDagComponent component, WorkPlanes workPlanes, WorkAxes workAxes, WorkPoints workPoints, PlanarSketches sketches2D, Sketches3D sketches3D, ComponentOccurrence ownerOccurrence)
    {
      if (component == null)
      {
        return;
      }

      ICadComponentOccurrence acwOccurrence = null;
      if (ownerOccurrence != null)
      {
        // Null when no product occurrence matches the name, type and transform; the geometry is
        // then added for all occurrences instead.
        acwOccurrence = FindOccurrenceByPath(component, ownerOccurrence);
      }

      foreach (WorkPlane workPlane in workPlanes)
      {
        if (this.IsVisible(workPlane))
        {
          ICadSupplementalGeometry acwGeometry = FindSupplementalGeometryByName(component, workPlane.Name);
          AddSuppGeomOccurrenceToView(namedView, component, acwGeometry, acwOccurrence);
        }
      }

      foreach (WorkAxis workAxis in workAxes)
      {
        if (this.IsVisible(workAxis))
        {
          ICadSupplementalGeometry acwGeometry = FindSupplementalGeometryByName(component, workAxis.Name);
          AddSuppGeomOccurrenceToView(namedView, component, acwGeometry, acwOccurrence);
        }
      }

      foreach (WorkPoint workPoint in workPoints)
      {
        if (this.IsVisible(workPoint))
        {
          ICadSupplementalGeometry acwGeometry = FindSupplementalGeometryByName(component, workPoint.Name);
          AddSuppGeomOccurrenceToView(namedView, component, acwGeometry, acwOccurrence);
        }
      }

      foreach (PlanarSketch planarSketch in sketches2D)
      {
        // "Consumed" sketches don't seem to be exposed to the user
        if (!planarSketch.Consumed && this.IsVisible(planarSketch))
        {
          ICadSupplementalGeometry acwGeometry = FindSupplementalGeometryByName(component, planarSketch.Name);
          AddSuppGeomOccurrenceToView(namedView, component, acwGeometry, acwOccurrence);
        }
      }


      // Assemblies pass null here, so only parts contribute 3D sketches.
      if (sketches3D != null)
      {
        foreach (Sketch3D sketch3D in sketches3D)
        {
          // "Consumed" sketches don't seem to be exposed to the user
          if (!sketch3D.Consumed && this.IsVisible(sketch3D))
          {
            ICadSupplementalGeometry acwGeometry = FindSupplementalGeometryByName(component, sketch3D.Name);
            AddSuppGeomOccurrenceToView(namedView, component, acwGeometry, acwOccurrence);
          }
        }
      }
    }

    /// <summary>
    /// Null geometry is ignored. With an occurrence, one entity is added; without one, an entity is
    /// added for each occurrence of the component.
    /// </summary>
    private static void AddSuppGeomOccurrenceToView(INamedView namedView, ICadDagComponent component, ICadSupplementalGeometry suppGeom, ICadComponentOccurrence occurrence)
    {
      if (suppGeom != null)
      {
        if (occurrence != null)
        {
          EntityIdFingerprint fp = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(suppGeom, occurrence));
          AddEntityToView(namedView, fp);
        }
        else
        {
          foreach (ICadComponentOccurrence occurrence2 in component.Occurrences)
          {
            EntityIdFingerprint fingerPrint = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(suppGeom, occurrence2));
            AddEntityToView(namedView, fingerPrint);
          }
        }
      }
    }

    /// <summary>
    /// Adds one fingerprint for the body in the given occurrence, or one per occurrence of the
    /// component when occurrence is null.
    /// </summary>
    private static void AddBodyOccurrenceToView(INamedView namedView, ICadDagComponent component, ICadBody body, ICadComponentOccurrence occurrence)
    {
      if (occurrence != null)
      {
        EntityIdFingerprint fp = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(body, occurrence));
        AddEntityToView(namedView, fp);
      }
      else
      {
        foreach (ICadComponentOccurrence occurrence2 in component.Occurrences)
        {
          EntityIdFingerprint fingerPrint = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(body, occurrence2));
          AddEntityToView(namedView, fingerPrint);
        }
      }
    }

    /// <summary>
    /// First supplemental geometry of the component with exactly this name, or null. Names are the
    /// link between the build and view passes, so duplicate names resolve to the first match.
    /// </summary>
    private ICadSupplementalGeometry FindSupplementalGeometryByName(ICadDagComponent ownerComponent, string name)
    {
      return ownerComponent.SupplementalGeometry.FirstOrDefault(geometry => geometry.Name == name);
    }

    /// <summary>
    /// The name serves as the persistent id and as both display names, with null turned into an
    /// empty string.
    /// </summary>
    private ICadSupplementalGeometry CreateSupplementalGeometry(ICadDagComponent component, SupplementalGeometryType sgType, string name)
    {
      string suppPid = name;
      ICadSupplementalGeometry supplementalGeometry = component.CreateCadGeometry(suppPid, sgType);
      supplementalGeometry.Name = SanitizeName(name);
      supplementalGeometry.PublishedName = SanitizeName(name);

      component.AddGeometry(supplementalGeometry);

      return supplementalGeometry;
    }

    /// <summary>
    /// Builds the plane's rectangle as four world points. The plane's size box is taken in plane
    /// coordinates, rotated by the plane's x and y axes and moved to its origin. The corners come
    /// out in the order min-min, min-max, max-max, max-min, which traces the outline. For example,
    /// min (0,0) and max (2,1) give local corners (0,0), (0,1), (2,1), (2,0) before the transform.
    /// </summary>
    private Vector3d[] GeneratePlaneOutline(WorkPlane workPlane)
    {
      workPlane.GetPosition(out Point startPoint, out UnitVector xVector, out UnitVector yVector);

      Matrix4x4 transformation = new Matrix4x4();
      transformation.SetRotations(this.ToVector3d(xVector), this.ToVector3d(yVector));

      transformation.SetTranslate(this.ToPoint3d(startPoint));
      workPlane.GetSize(out Point minPoint, out Point maxPoint);

      // ToPoint3d has already scaled these, so the extents and the origin are in the same units.
      Vector3d untransformed_min = this.ToPoint3d(minPoint);
      Vector3d untransformed_max = this.ToPoint3d(maxPoint);

      Vector3d[] r =
      {
      transformation.TransformPosition(new Vector3d(untransformed_min.X, untransformed_min.Y, 0)),
      transformation.TransformPosition(new Vector3d(untransformed_min.X, untransformed_max.Y, 0)),
      transformation.TransformPosition(new Vector3d(untransformed_max.X, untransformed_max.Y, 0)),
      transformation.TransformPosition(new Vector3d(untransformed_max.X, untransformed_min.Y, 0)),
      };

      return r;
    }

    /// <summary>
    /// Creates datum plane, axis and point geometry for work features that are not construction
    /// items. The view pass later finds them by the same names.
    /// </summary>
    private void ProcessSupplementalGeometryFromWorkItems(WorkPlanes workPlanes, WorkAxes workAxes, WorkPoints workPoints, ICadDagComponent component)
    {
      foreach (WorkPlane workPlane in workPlanes)
      {
        if (workPlane.Construction) // Don't return them for "3D PDF Mimic 2D DWG" mode.
        {
          continue;
        }

        ICadSupplementalGeometry suppGeom = this.CreateSupplementalGeometry(component, SupplementalGeometryType.SupplementalGeometryDatumPlane, workPlane.Name);

        Vector3d[] polygon = this.GeneratePlaneOutline(workPlane);
        suppGeom.CreateDatumPlane(polygon);
      }

      foreach (WorkAxis workAxis in workAxes)
      {
        if (workAxis.Construction) // Don't return them for "3D PDF Mimic 2D DWG" mode.
        {
          continue;
        }

        this.GenerateAxis(workAxis, out Vector3d p1, out Vector3d p2);

        ICadSupplementalGeometry suppGeom = this.CreateSupplementalGeometry(component, SupplementalGeometryType.SupplementalGeometryDatumAxis, workAxis.Name);
        suppGeom.CreateDatumAxis(p1, p2);
      }

      foreach (WorkPoint workPoint in workPoints)
      {
        if (workPoint.Construction) // Don't return them for "3D PDF Mimic 2D DWG" mode.
        {
          continue;
        }

        ICadSupplementalGeometry suppGeom = this.CreateSupplementalGeometry(component, SupplementalGeometryType.SupplementalGeometryDatumPoint, workPoint.Name);
        Vector3d point = this.ToPoint3d(workPoint.Point);
        suppGeom.CreateDatumPoint(point);
      }
    }

    /// <summary>
    /// Creates reference geometry for each named, unconsumed sketch and fills its visual
    /// representation with line strips, adding 2D sketch text boxes as filled triangles. The
    /// Primitives object is attached before rendering, and the render methods return the object
    /// they are given, so the attached object is the one that gets filled.
    /// </summary>
    private void ProcessSupplementalGeometryFromSketches(PlanarSketches sketches2D, Sketches3D sketches3D, ICadDagComponent component)
    {
      if (sketches3D != null)
      {
        logger.Log(LogLevel.Debug, "#Sketches 3D " + sketches3D.Count);

        foreach (Sketch3D sketch3d in sketches3D)
        {
          logger.Log(LogLevel.Debug, "  Sketch Name " + sketch3d.Name);
          if (sketch3d.Consumed) // Don't return geometry consumed by other features
          {
            continue;
          }

          if (sketch3d.Name == null)
          {
            continue;
          }

          {
            ICadSupplementalGeometry suppGeom = this.CreateSupplementalGeometry(component, SupplementalGeometryType.SupplementalGeometryReferenceGeometry, sketch3d.Name);
            suppGeom.CreateReferenceGeometry();

            Primitives primitives = new Primitives();
            suppGeom.VisualRepresentation = primitives;

            // Green is the fallback color; 3D sketch entities are drawn in it without checking for
            // an override color.
            Color4f defaultColor = new Color4f(0, 1, 0);
            foreach (SketchEntity3D entity in sketch3d.SketchEntities3D)
            {
              primitives = this.Render3DSketchEntity(entity, defaultColor, sketch3d.Name, primitives);
            }
          }
        }
      }

      logger.Log(LogLevel.Debug, "#Sketches 2D " + sketches2D.Count);
      foreach (PlanarSketch planarSketch in sketches2D)
      {
        logger.Log(LogLevel.Debug, "  Sketch Name " + planarSketch.Name);

        if (planarSketch.Consumed) // Don't return geometry consumed by other features
        {
          continue;
        }

        if (planarSketch.Name == null)
        {
          continue;
        }

        {
          ICadSupplementalGeometry suppGeom = this.CreateSupplementalGeometry(component, SupplementalGeometryType.SupplementalGeometryReferenceGeometry, planarSketch.Name);
          suppGeom.CreateReferenceGeometry();

          Primitives primitives = new Primitives();
          suppGeom.VisualRepresentation = primitives;

          Color4f defaultColor = new Color4f(0, 1, 0);

          foreach (TextBox textBox in planarSketch.TextBoxes)
          {
            this.Render2DSketchTextBox(textBox, primitives);
          }

          foreach (SketchEntity entity in planarSketch.SketchEntities)
          {
            primitives = this.Render2DSketchEntity(entity, defaultColor, planarSketch.Name, primitives);
          }
        }
      }
    }

    /// <summary>
    /// The text box's facets are added as one triangle group in the text box's color. A failure is
    /// logged with the text, and the sketch continues.
    /// </summary>
    private void Render2DSketchTextBox(TextBox textBox, Primitives primitives)
    {
      int numVertices = 0;
      int numTriangles = 0;

      double[] txtVertexCoords = Array.Empty<double>();
      int[] txtVertexIndices = Array.Empty<int>();
      try
      {
        textBox.GetFacetsInfo(out numVertices, out numTriangles, out txtVertexCoords, out txtVertexIndices);
        Color4f textColor = this.GetColorFromInventorColor(textBox.Color);

        MakeTrianglesFillPrimitiveGroup(primitives, numVertices, txtVertexCoords, txtVertexIndices, textColor);
      }
      catch (Exception)
      {
        logger.Log(LogLevel.Error, "Cannot render sketch text " + textBox.FormattedText);
      }
    }

    /// <summary>
    /// Non-construction 3D sketch curves become line strips in defaultColor. Points produce
    /// nothing, and unlisted types are logged. Each curve's evaluator is fetched inside
    /// GenerateSketchCurves, so a failure there skips only that entity.
    /// </summary>
    private Primitives Render3DSketchEntity(SketchEntity3D sketchEntity, Color4f defaultColor, string sketchName, Primitives primitives)
    {
      if (!sketchEntity.Construction) // Don't return construction geometry
      {
        switch (sketchEntity.Type)
        {
          case ObjectTypeEnum.kSketchPoint3DObject:
            break;

          case ObjectTypeEnum.kSketchLine3DObject:
          {
            SketchLine3D curve = (SketchLine3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchFixedSpline3DObject:
          {
            SketchFixedSpline3D curve = (SketchFixedSpline3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchControlPointSpline3DObject:
          {
            SketchControlPointSpline3D curve = (SketchControlPointSpline3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchSpline3DObject:
          {
            SketchSpline3D curve = (SketchSpline3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchArc3DObject:
          {
            SketchArc3D curve = (SketchArc3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchEllipticalArc3DObject:
          {
            SketchEllipticalArc3D curve = (SketchEllipticalArc3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchCircle3DObject:
          {
            SketchCircle3D curve = (SketchCircle3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchEllipse3DObject:
          {
            SketchEllipse3D curve = (SketchEllipse3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          case ObjectTypeEnum.kSketchEquationCurve3DObject:
          {
            SketchEquationCurve3D curve = (SketchEquationCurve3D)sketchEntity;
            this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => curve.Geometry.Evaluator, defaultColor, ref primitives);
            break;
          }

          default:
            logger.Log(LogLevel.Warning, "Cannot convert sketch entity type " + sketchEntity.Type + " on sketch " + sketchName);
            break;
        }
      }

      return primitives;
    }

    /// <summary>
    /// 2D counterpart of Render3DSketchEntity. Each curve uses its override color if one is set,
    /// else defaultColor, and is stroked from its 3D geometry. Points and construction entities are
    /// skipped, and unlisted types are ignored without a log entry.
    /// </summary>
    private Primitives Render2DSketchEntity(SketchEntity sketchEntity, Color4f defaultColor, string sketchName, Primitives primitives)
    {
      if (!sketchEntity.Construction && sketchEntity.Type != ObjectTypeEnum.kSketchPointObject) // Don't return construction geometry
      {
        if (sketchEntity.Type == ObjectTypeEnum.kSketchLineObject)
        {
          var line = (SketchLine)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchCircleObject)
        {
          var line = (SketchCircle)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchArcObject)
        {
          var line = (SketchArc)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchEllipseObject)
        {
          var line = (SketchEllipse)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchEllipticalArcObject)
        {
          var line = (SketchEllipticalArc)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchControlPointSplineObject)
        {
          var line = (SketchControlPointSpline)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchSplineObject)
        {
          var line = (SketchSpline)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
        else if (sketchEntity.Type == ObjectTypeEnum.kSketchEquationCurveObject)
        {
          var line = (SketchEquationCurve)sketchEntity;
          Color4f lineColor = line.OverrideColor != null ? this.GetColorFromInventorColor(line.OverrideColor) : defaultColor;
          this.GenerateSketchCurves(sketchName, sketchEntity.Type, () => line.Geometry3d.Evaluator, lineColor, ref primitives);
        }
      }

      return primitives;
    }

    /// <summary>
    /// The evaluator is obtained through a delegate so that an exception from the Geometry property
    /// is caught here and logged as a warning, instead of ending the whole sketch.
    /// </summary>
    private void GenerateSketchCurves(string sketchName, ObjectTypeEnum sketchEntityType, Func<CurveEvaluator> getCurveEval, Color4f lineColor, ref Primitives primitives)
    {
      CurveEvaluator curveEval;

      try
      {
        curveEval = getCurveEval();
      }
      catch
      {
        logger.Log(LogLevel.Warning, "Unable to get CurveEvaluator for sketch entity type " + sketchEntityType + " on sketch " + sketchName);
        return;
      }

      GenerateCurvesFromEdge(lineColor, ref primitives, curveEval, LineFont.PlainLine);
    }

    /// <summary>
    /// Strokes the curve's full parameter range at CurveTolerance into one line strip. GetStrokes
    /// returns x,y,z triples, so point k starts at index 3k; for example, 3 points give 9 doubles
    /// and 3 vertices. The index list is registered with the group before the loop fills it.
    /// </summary>
    private static void GenerateCurvesFromEdge(Color4f lineColor, ref Primitives primitives, CurveEvaluator curveEval, LineFont lineStyle)
    {
      curveEval.GetParamExtents(out double minParam, out double maxParam);

      double[] strokes = Array.Empty<double>();
      curveEval.GetStrokes(minParam, maxParam, CurveTolerance, out int numPoints, out strokes);

      var pg = primitives.NewOrReusePrimitiveGroup(PrimitiveType.LineStrip, lineColor, lineStyle, 0.25f);
      var indexList = new List<int>();
      primitives.AddVertexIndexList(pg, indexList);

      for (int i = 0; i < numPoints * 3; i += 3)
      {
        Vector3d pos = new Vector3d(strokes[i] * ScaleFactor, strokes[i + 1] * ScaleFactor, strokes[i + 2] * ScaleFactor);
        indexList.Add(primitives.AddVertex(new Coords3f(pos)));
      }
    }

    /// <summary>
    /// End points of the axis taken from its displayed size, scaled by ToPoint3d.
    /// </summary>
    private void GenerateAxis(WorkAxis workAxis, out Vector3d p1, out Vector3d p2)
    {
      workAxis.GetSize(out Point start, out Point finish);
      p1 = this.ToPoint3d(start);
      p2 = this.ToPoint3d(finish);
    }

    /// <summary>
    /// Assembly counterpart of ProcessPartDesignViewRepresentations. One view is made per stored
    /// representation and filled by AddVisibleEntitiesOnAssembly. A failed representation is logged
    /// as a warning, and the representation active at the start is re-activated afterwards.
    /// </summary>
    private void ProcessAssemblyDesignViewRepresentations(AssemblyComponentDefinition assyDefn, ICadAssembly topAssy)
    {
      RepresentationsManager representationsManager = assyDefn.RepresentationsManager;
      string activeDvrName = this.GetNameOfActiveDesignViewRepresentation(representationsManager);

      logger.Log(LogLevel.Debug, "Num DesignViewRepresentations " + this.allValidTopLevelDesignViewRepresentations.Length);
      topAssy.OwnerCadDoc.GetProduct().RebuildOccurrenceTree();

      int i = 0;
      foreach (DesignViewRepresentation dvr in this.allValidTopLevelDesignViewRepresentations)
      {
        i++;
        try
        {
          dvr.Activate();

          INamedView view = this.CreateNewView(topAssy, dvr, this.allValidTopLevelDesignViewRepresentations.Length);
          if (view == null)
          {
            continue;
          }

          this.AddVisibleEntitiesOnAssembly(view, assyDefn, topAssy);
        }
        catch (Exception ex)
        {
          logger.Log(LogLevel.Warning, "Error " + ex.Message + " processing view: " + i);
        }
      }

      this.ActivateNamedDesignViewRepresentation(activeDvrName);

      ReleaseComObject(representationsManager);
    }

    /// <summary>
    /// Fills a view for the top assembly with its own annotations, then its own supplemental
    /// geometry, then the visible occurrence tree. The Inventor occurrences are kept in a list for
    /// the whole traversal and released after it.
    /// </summary>
    private void AddVisibleEntitiesOnAssembly(INamedView namedView, AssemblyComponentDefinition assyDefn, ICadAssembly topAssy)
    {
      if (this.useNewAssemblyModelAnnotationsApi)
      {
        try
        {
          if (((AssemblyDocument)assyDefn.Document).ObjectVisibility.Annotations3D)
          {
            // Only the top-level assembly shows its general notes, through the isTopLevelComponent
            // argument.
            this.ShowVisibleGdtAnnotations(assyDefn.ModelAnnotations, namedView, topAssy.Occurrences.First(), this.IsTopLevel(assyDefn));
          }
        }
        catch (Exception)
        {
          this.useNewAssemblyModelAnnotationsApi = false;
        }
      }

      // The first occurrence of the top assembly is the root; its child nodes are matched against
      // the Inventor occurrences.
      ICadAssemblyOccurrence rootOccurrence = (ICadAssemblyOccurrence)topAssy.Occurrences.First();
      this.ShowVisibleSupplementalGeometry(namedView, assyDefn, rootOccurrence);

      // Invisible/suppressed components cannot be traversed.
      // ComponentOccurrencePaths.Visible can be false at the top level even if they are inside a visible subassembly.
      // Normally, COP's use ComponentOccurrences.AllReferencedOccurrences which silently ignores hidden and suppressed occurrences.
      // But since we are using ComponentOccurrences, we need to apply an Inventor visibility filter.

      // Inventor aggressively releases COM object RCW objects which CLR doesn't know about. Any COM object retrieved from an Inventor object needs to be kept in scope, else bad things will happen.
      List<ComponentOccurrence> invOccurrences = new List<ComponentOccurrence>();

      // Excluded and suppressed occurrences are dropped before alignment, as in the build pass.
      foreach (ComponentOccurrence occ in assyDefn.Occurrences)
      {
        if (!occ.Excluded && !occ.Suppressed)
        {
          invOccurrences.Add(occ);
        }
      }

      TraverseVisibleOccurrences(namedView, invOccurrences, rootOccurrence.Nodes.ToList(), null);

      foreach (ComponentOccurrence invOccurrence in invOccurrences)
      {
        ReleaseComObject(invOccurrence);
      }
    }

    /// <summary>
    /// Walks one level of the occurrence tree. Inventor occurrences are paired with product
    /// occurrences by position and name, and visible pairs are recursed into. An Inventor
    /// occurrence without a partner gets null and is skipped.
    /// </summary>
    private void TraverseVisibleOccurrences(INamedView view, List<ComponentOccurrence> invOccurrences, List<ICadComponentOccurrence> oldAcwOccurrences, Color4f currentOverrideColor)
    {
      List<ICadComponentOccurrence> acwOccurrences = this.AlignListsOfOccurrences(invOccurrences, oldAcwOccurrences);

      if (invOccurrences.Count != acwOccurrences.Count)
      {
        throw new Exception("Mismatch in count");
      }

      for (int i = 0; i < invOccurrences.Count; i++)
      {
        ComponentOccurrence invOccurrence = invOccurrences[i];
        if (!invOccurrence.Excluded && !invOccurrence.Suppressed)
        {
          ICadComponentOccurrence acwOccurrence = acwOccurrences[i];

          if (acwOccurrence != null)
          {
            if (invOccurrence.Visible)
            {
              currentOverrideColor = this.TraverseVisibleOccurrenceRecurse(view, currentOverrideColor, invOccurrence, acwOccurrence);
            }
          }
        }
      }
    }

    /// <summary>
    /// Pairs two ordered lists in a single forward walk; a product occurrence is consumed only when
    /// its instance's published name equals the current Inventor occurrence's name. For example,
    /// Inventor [A, B, C] and product [A, C] give [A, null, C]. The result always has one entry per
    /// Inventor occurrence.
    /// </summary>
    private List<ICadComponentOccurrence> AlignListsOfOccurrences(List<ComponentOccurrence> invOccurrences, List<ICadComponentOccurrence> acwOccurrences)
    {
      int acwOccIndex = 0;
      List<ICadComponentOccurrence> alignedAcwOccurrences = new List<ICadComponentOccurrence>();

      foreach (ComponentOccurrence invOcc in invOccurrences)
      {
        if (acwOccIndex < acwOccurrences.Count && acwOccurrences[acwOccIndex].Instance.PublishedName == invOcc.Name)
        {
          alignedAcwOccurrences.Add(acwOccurrences[acwOccIndex++]);
        }
        else
        {
          alignedAcwOccurrences.Add(null);
        }
      }

      return alignedAcwOccurrences;
    }

    /// <summary>
    /// A part occurrence gets its color override and its visible bodies. An assembly occurrence
    /// recurses into its unexcluded, unsuppressed children, and its own override color, if any,
    /// replaces the inherited one for that subtree. Annotations, and under EntireFile scope
    /// supplemental geometry, are then added for both kinds.
    /// </summary>
    private Color4f TraverseVisibleOccurrenceRecurse(INamedView view, Color4f currentOverrideColor, ComponentOccurrence invOccurrence, ICadComponentOccurrence acwOccurrence)
    {
      // Traverse parts
      if (invOccurrence.DefinitionDocumentType != DocumentTypeEnum.kAssemblyDocumentObject && acwOccurrence is ICadPartOccurrence)
      {
        if (acwOccurrence is ICadPartOccurrence)
        {
          try
          {
            this.AddPerViewPartOccurrenceColorOverrides(view, invOccurrence, (ICadPartOccurrence)acwOccurrence, currentOverrideColor);

            ICadPart part = ((ICadPartOccurrence)acwOccurrence).ReferencedPart;

            // With occurrence graphics or a body override, bodies are taken from the occurrence,
            // matching how FindOrCreatePart tessellated them; otherwise they come from the
            // definition.
            if (useOccurrenceGraphics || invOccurrence.HasBodyOverride) 
            {
              // For mirrored parts, MirroredBody/MirroredFace must be accessed to see affected faces
              // Proxy.Bodies needed instead of .SurfaceBodies to get exact edge/face/body color overrides.
              this.AddVisibleBodiesFromOccurrence(part, invOccurrence, view, acwOccurrence);
            }
            else
            {
              PartComponentDefinition partDef = (PartComponentDefinition)invOccurrence.Definition;
              this.AddVisibleBodiesFromDefinition(part, partDef, view, acwOccurrence);
            }           
          }
          catch (Exception ex)
          {
            logger.Log(LogLevel.Warning, "Error processing occurrence " + acwOccurrence.Name + " in view " + view.Name + ": " + ex.Message);
          }
        }
      }
      else // Traverse assemblies
      {
        // The inherited color is put back after the subtree, so sibling occurrences are not
        // affected by this assembly's override.
        Color4f saveOverrideColor = currentOverrideColor;
        Color4f perViewColorOverride = this.GetPerViewAssemblyOccurrenceColorOverrides(invOccurrence);
        if (perViewColorOverride != null)
        {
          currentOverrideColor = perViewColorOverride;
        }

        // Inventor aggressively releases COM object RCW objects which CLR doesn't know about. Any COM object retrieved from an Inventor object needs to be kept in scope.
        List<ComponentOccurrence> invOccurrences = new List<ComponentOccurrence>();
        foreach (ComponentOccurrence occ in invOccurrence.SubOccurrences)
        {
          if (!occ.Excluded && !occ.Suppressed)
          {
            invOccurrences.Add(occ);
          }
        }

        this.TraverseVisibleOccurrences(view, invOccurrences, ((ICadAssemblyOccurrence)acwOccurrence).Nodes.ToList(), currentOverrideColor);

        foreach (ComponentOccurrence invOccurrence2 in invOccurrences)
        {
          ReleaseComObject(invOccurrence2);
        }

        currentOverrideColor = saveOverrideColor;
      }

      this.AddVisibleGdtOnOccurrence(view, invOccurrence, acwOccurrence);

      if (this.preferences.SupplementalGeometryImportScope == EScope.EntireFile)
      {
        this.AddVisibleSupplementalGeometryOnOccurrence(view, invOccurrence, acwOccurrence);
      }

      return currentOverrideColor;
    }

    /// <summary>
    /// Adds the fingerprint once, then checks that it resolves to an entity in the product. An
    /// unresolved fingerprint throws, and the per-representation catch logs it.
    /// </summary>
    private static void AddEntityToView(INamedView view, ICoreFingerprint entityFingerprint)
    {
      // All occurrences have been synced into the data base by this point, render geometry
      if (!view.EntitiesToShow.Contains(entityFingerprint))
      {
        view.AddEntityToShow(entityFingerprint);
      }

      if (view.OwnerCadDoc.GetProduct().FindEntityByFingerprint(entityFingerprint) == null)
      {
        throw new Exception("AddEntityToView fp");
      }
    }

    /// <summary>
    /// Adds an occurrence's own supplemental geometry. For parts the occurrence is passed on, so
    /// the geometry is tied to the matching product occurrence. Exceptions are swallowed so that
    /// one occurrence cannot stop the view.
    /// </summary>
    private void AddVisibleSupplementalGeometryOnOccurrence(INamedView view, ComponentOccurrence componentOccurrence, ICadComponentOccurrence acwOccurrence)
    {
      if (componentOccurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
      {
        if (this.useNewAssemblyModelAnnotationsApi)
        {
          try // Prefer to use 3D dimension API since 3D pictorial MBD frequently comes from Inventor assemblies.
          {
            AssemblyComponentDefinition assyDefn = (AssemblyComponentDefinition)componentOccurrence.Definition;
            this.AddVisibleSupplementalGeometryOnAssembly(view, assyDefn, acwOccurrence.DagComponent);
          }
          catch (Exception)
          {
          }
        }
      }
      else // Old API on components
      {
        try
        {
          PartComponentDefinition partDefn = (PartComponentDefinition)componentOccurrence.Definition;
          this.AddVisibleSupplementalGeometryOnPart(view, partDefn, acwOccurrence.DagComponent, componentOccurrence);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Adds the annotations defined inside the occurrence's part or subassembly. They are never
    /// treated as top level, so their general notes are skipped. Nothing is added when the opened
    /// assembly hides component annotations.
    /// </summary>
    private void AddVisibleGdtOnOccurrence(INamedView view, ComponentOccurrence componentOccurrence, ICadComponentOccurrence acwOccurrence)
    {
      // If the component annotations 3D checkbox is off at the component assembly level, the Add does not show them in iMate.
      if (this.assemblyDocument != null && this.useNewComponentAnnotations3DApi)
      {
        try
        {
          if (!this.assemblyDocument.ObjectVisibility.ComponentAnnotations3D)
          {
            return;
          }
        }
        catch (Exception)
        {
          this.useNewComponentAnnotations3DApi = false;
        }
      }

      if (componentOccurrence.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
      {
        if (this.useNewAssemblyModelAnnotationsApi) // Prefer to use 3D dimension API since 3D pictorial MBD frequently comes from Inventor assemblies.
        {
          try
          {
            AssemblyComponentDefinition assyDefn = (AssemblyComponentDefinition)componentOccurrence.Definition;
            this.ShowVisibleGdtAnnotations(assyDefn.ModelAnnotations, view, acwOccurrence, false);
          }
          catch (Exception)
          {
            this.useNewAssemblyModelAnnotationsApi = false;
          }
        }
      }
      else
      {
        try
        {
          PartComponentDefinition partDefn = (PartComponentDefinition)componentOccurrence.Definition;
          this.ShowVisibleGdtAnnotations(partDefn.ModelAnnotations, view, acwOccurrence, false);
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Adds the GD&amp;T entities created for each visible, processed annotation as fingerprints
    /// tied to acwOccurrence. A composite annotation maps to its base and child entities, so all of
    /// them are shown with it.
    /// </summary>
    private void ShowVisibleGdtAnnotations(ModelAnnotations annots, INamedView namedView, ICadComponentOccurrence acwOccurrence, bool isTopLevelComponent)
    {
      foreach (ModelAnnotation annot in annots)
      {
        // Don't display annotations that exist within an assembly that don't have a corresponding ModelAnnotation visible.
        // For example, when you see a view labeled "Detail View", the underlying Inventor view is really "TableA", and sometimes has a general note that is only visible in the detail view (but the demo 3D PDF's merged it into "TableA".
        // Custom AnnotationSetView is visible, but sometimes parts above it are not visible (particularly if the command was not applied to all parts)
        if (!annot.Visible || !AnnotationExists(annot))
        {
          continue;
        }

        // General notes in non-top level components are not visible
        // Important so "Model.Entire Model" doesn't get 2-4 extra balloons per view.
        if (!isTopLevelComponent && annot.Type == ObjectTypeEnum.kModelGeneralNoteObject)
        {
          continue;
        }

        // Views of the entire model are "Super Views" that are placed ontop of the model. Occurrence level annotations need a meaningless CoreEntityId, using the Parent/Root is sufficient to create it.
        foreach (ICadGdtAnnotation gdt in annotationsDictionary[annot])
        {
          EntityIdFingerprint f = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(gdt, acwOccurrence));
          AddEntityToView(namedView, f);
        }
      }
    }

    /// <summary>
    /// The occurrence's own appearance override replaces the inherited assembly color. With
    /// neither, no override is added.
    /// </summary>
    private void AddPerViewPartOccurrenceColorOverrides(INamedView view, ComponentOccurrence componentOccurrence, ICadPartOccurrence partOccurrence, Color4f currentOverrideColor)
    {
      Color4f occColor = currentOverrideColor;
      if (componentOccurrence.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
      {
        occColor = this.GetAppearanceColor(componentOccurrence.Appearance);
      }

      if (occColor != null)
      {
        EntityIdFingerprint f = new EntityIdFingerprint(CoreEntityIdFactory.CreateCoreEntityId(partOccurrence));
        view.AddColorOverride(f, occColor);
      }
    }

    /// <summary>
    /// Override color of an assembly occurrence, or null when it has no override or its appearance
    /// has no recognized color channel.
    /// </summary>
    private Color4f GetPerViewAssemblyOccurrenceColorOverrides(ComponentOccurrence componentOccurrence)
    {
      if (componentOccurrence.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance)
      {
        Color4f color = this.GetAppearanceColor(componentOccurrence.Appearance);
        if (color != null)
        {
          return color;
        }
      }

      return null;
    }

    /// <summary>
    /// Finds the product occurrence for an Inventor occurrence by component name, occurrence name,
    /// definition type, and a transform computed the same way as when the instance was created.
    /// </summary>
    private ICadComponentOccurrence FindOccurrenceByPath(ICadDagComponent ownerComponent, ComponentOccurrence componentOccurrence)
    {
      Matrix4x4 occurrenceCoreMatrix = GetSubOccurrenceMatrix4x4(componentOccurrence);
      string compDocName = GetComponentName(componentOccurrence);
      ComponentDefinition def = componentOccurrence.Definition;

      return FindOccurrenceByNameAndTransform(ownerComponent, compDocName, componentOccurrence.Name, occurrenceCoreMatrix, def.Type);
    }

    /// <summary>
    /// Linear scan of all product occurrences, where the first match wins. The transform is
    /// compared with Matrix4x4.Equals, so it must be derived exactly as it was at instance
    /// creation.
    /// </summary>
    private ICadComponentOccurrence FindOccurrenceByNameAndTransform(ICadDagComponent ownerComponent, string compName, string occName, Matrix4x4 matrix, ObjectTypeEnum componentDefinitionType)
    {
      foreach (ICadComponentOccurrence occurrence in ownerComponent.OwnerCadDoc.GetProduct().Occurrences)
      {
        if (occurrence.Instance != null &&
            occurrence.Instance.ReferencedEntity.PublishedName == compName &&
            this.IsSameComponentType(occurrence.Instance.ReferencedEntity.TypeOfEntity, componentDefinitionType) &&
            occurrence.Instance.PublishedName == occName &&
            occurrence.InstanceTransform.Equals(matrix))
        {
          return occurrence;
        }
      }

      return null;
    }

    /// <summary>
    /// Returns true for assembly with assembly and for part with part, where sheet metal counts as
    /// a part, and false for a mismatch. Any other combination throws.
    /// </summary>
    private bool IsSameComponentType(EntityType componentEntityType, ObjectTypeEnum componentDefinitionType)
    {
      bool isPartDefinition = componentDefinitionType == ObjectTypeEnum.kPartComponentDefinitionObject || componentDefinitionType == ObjectTypeEnum.kSheetMetalComponentDefinitionObject;

      if (componentEntityType == EntityType.AssemblyType)
      {
        if (componentDefinitionType == ObjectTypeEnum.kAssemblyComponentDefinitionObject)
        {
          return true;
        }

        if (isPartDefinition)
        {
          return false;
        }
      }

      if (componentEntityType == EntityType.PartType)
      {
        if (isPartDefinition)
        {
          return true;
        }

        if (componentDefinitionType == ObjectTypeEnum.kAssemblyComponentDefinitionObject)
        {
          return false;
        }
      }

      throw new Exception("Check types");
    }

    private bool IsMasterView(DesignViewRepresentation dvr)
    {
      return dvr.DesignViewType == DesignViewTypeEnum.kMasterDesignViewType;
    }

    /// <summary>
    /// Stores the document views and valid representations for later passes and creates a transient
    /// fallback camera. When camera is null, no master camera is kept and CreateNewView falls back
    /// to its camera-less path.
    /// </summary>
    private void SaveDocumentViewsCurrentCameraAndValidDesignViewRepresentations(Camera camera, Views documentViews, RepresentationsManager representationsManager)
    {
      this.allDocumentViews = documentViews;
      this.allValidTopLevelDesignViewRepresentations = this.GetValidDesignViewRepresentations(representationsManager);

      saveMasterCamera = null;
      transientCamera = this.inventorApp.TransientObjects.CreateCamera();

      if (camera == null)
      {
        return;
      }

      saveMasterCamera = camera;
      saveEye = null;
      saveTarget = null;
      saveUpVector = null;

      saveEye = camera.Eye;
      saveTarget = camera.Target;
      saveUpVector = camera.UpVector;
    }

    /// <summary>
    /// With a null camera it returns before releasing anything. Otherwise the saved values, if any,
    /// are applied without transition and the saved objects are released.
    /// </summary>
    private void RestoreCamera(ref Camera camera)
    {
      if (camera == null)
      {
        return;
      }

      if (saveEye != null)
      {
        camera.Eye = saveEye;
        camera.Target = saveTarget;
        camera.UpVector = saveUpVector;

        camera.ApplyWithoutTransition();
      }

      ReleaseComObject(saveMasterCamera);
      ReleaseComObject(saveEye);
      ReleaseComObject(saveTarget);
      ReleaseComObject(saveUpVector);
    }

    /// <summary>
    /// The master representation uses the saved camera refitted to the component's bounding box, or
    /// a default camera when it is the only representation; otherwise it gets no view. Other
    /// representations use their own camera, and a half-section view gets a clipping plane through
    /// the section plane.
    /// </summary>
    private INamedView CreateNewView(ICadDagComponent component, DesignViewRepresentation dvr, int numDvrs)
    {
      if (this.IsMasterView(dvr))
      {
        if (saveMasterCamera != null)
        {
          INamedView newView = this.CreateViewFromCamera(component, dvr.Name, saveMasterCamera);
          newView.CameraFitToBbox(component.CalculateBoundingBox(true));

          return newView;
        }

        // If the master design view has hidden occurrences, it will not create a camera that captures them.
        if (numDvrs == 1)
        {
          return this.CreateViewWithoutCamera(component, dvr.Name);
        }

        return null;
      }
      else
      {
        // A non-master representation always gets a view, built from its own camera.
        INamedView newView = this.CreateViewFromCamera(component, dvr.Name, dvr.Camera);

        dvr.GetSectionViewInfo(out SectionViewTypeEnum sectionViewType, out Plane startPlane, out _);
        if (sectionViewType == SectionViewTypeEnum.kHalfSectionViewType)
        {
          // 3D PDF Inventor Half Section does not ever move the camera into place. It renders the opposite view, clipping half of the part away, along a plane which defines the projection direction.
          Vector3d selmevexPlanePoint = this.ToPoint3d(startPlane.RootPoint);

          // Negate the vector to clip the part away that should not be displayed.
          Vector3d selmevexPlaneVector = this.ToVector3d(startPlane.Normal);

          newView.AddClippingPlane(new Plane3d(selmevexPlanePoint, selmevexPlaneVector.Scale(-1)));
        }

        return newView;
      }
    }

    /// <summary>
    /// Default orthographic view looking along (-1,1,-1) with Z up, fitted to bbox and adjusted so
    /// the box is not clipped.
    /// </summary>
    private static void SetDefaultCameraView(INamedView view, BBox bbox)
    {
      view.Projection = EViewProjectionMode.Orthographic;
      view.Position = new Vector3d(0, 0, 0);
      view.ViewDirection = new Vector3d(-1, 1, -1);
      view.ViewDirection.NormalizeInPlace();
      view.UpVector = new Vector3d(0, 0, 1);
      view.CameraFitToBbox(bbox);
      view.AdjustCameraToAvoidClipping(bbox);
    }

    private INamedView CreateViewWithoutCamera(ICadDagComponent component, string viewName)
    {
      INamedView view = component.OwnerCadDoc.GetProduct().CreateNamedView(viewName, RenderMode.Shaded, component.ActionId, component);
      component.AddView(view);

      BBox bbox = component.OwnerCadDoc.GetProduct().BoundingBox;

      SetDefaultCameraView(view, bbox);

      return view;
    }

    /// <summary>
    /// Copies an Inventor camera into a named view. For example, a raw eye at (0,0,1000) and a
    /// target at the origin give position (0,0,10), direction (0,0,-1) and target distance 10.
    /// Extents of width 300 and height 200 give ClipX 1.5, ClipY 1.0 and WindowSize 1.0.
    /// </summary>
    private INamedView CreateViewFromCamera(ICadDagComponent component, string viewName, Camera camera)
    {
      INamedView view = component.OwnerCadDoc.GetProduct().CreateNamedView(viewName, RenderMode.Shaded, component.ActionId, component);
      component.AddView(view);

      view.Position = this.ToPoint3d(camera.Eye);
      Vector3d vTarget = this.ToPoint3d(camera.Target);
      Vector3d vCenterOfInterestDiff = new Vector3d(view.Position, vTarget);
      view.ViewDirection = vCenterOfInterestDiff.Normalize();
      view.TargetDistance = (float)vCenterOfInterestDiff.Length();
      view.UpVector = this.ToVector3d(camera.UpVector);
      view.Projection = camera.Perspective ? EViewProjectionMode.Perspective : EViewProjectionMode.Orthographic;
      view.FieldOfView = 0.7f;

      // Z clipping distance remains zero intentionally, it is always autoset

      camera.GetExtents(out double width, out double height);

      view.WindowSize = (float)height * ScaleFactor * 0.5f;
      view.ClipX = (float)width * ScaleFactor * 0.5f;
      view.ClipY = (float)height * ScaleFactor * 0.5f;

      if (view.Projection == EViewProjectionMode.Orthographic)
      {
        BBox bbox = component.OwnerCadDoc.GetProduct().BoundingBox;

        // Orthographic views are adjusted against the product's bounding box so the model is not
        // cut off; an empty box is skipped.
        if (!bbox.IsEmpty())
        {
          view.AdjustCameraToAvoidClipping(bbox);
        }
      }

      return view;
    }

    /// <summary>
    /// Adds a part definition's visible bodies to the view by name: visible solid bodies, visible
    /// non-solid bodies of unsuppressed work surfaces, and one entry per entity of each
    /// unsuppressed mesh feature under the feature's name. These names match the ones
    /// BuildPartMeshGeometryFromDefinition gives, including the text null for an unnamed body.
    /// </summary>
    private void AddVisibleBodiesFromDefinition(ICadPart part, PartComponentDefinition partDefn, INamedView namedView, ICadComponentOccurrence acwOcc)
    {
      logger.Log(LogLevel.Debug, "View " + namedView.Name);

      SurfaceBodies surfaceBodies = partDefn.SurfaceBodies;
      foreach (SurfaceBody surfBody in surfaceBodies)
      {
        if (surfBody.Visible)
        {
          string surfBodyName = surfBody.Name ?? "null";
          ICadBody body = part.BodyByName(surfBodyName);
          AddBodyOccurrenceToView(namedView, part, body, acwOcc);
        }

        ReleaseComObject(surfBody);
      }

      ReleaseComObject(surfaceBodies);

      WorkSurfaces workSurfaces = partDefn.WorkSurfaces;
      foreach (WorkSurface workSurf in workSurfaces)
      {
        if (!workSurf.Suppressed)
        {
          foreach (SurfaceBody workSurfBody in workSurf.SurfaceBodies)
          {
            if (!workSurfBody.IsSolid && workSurfBody.Visible)
            {
              string workSurfBodyName = workSurfBody.Name ?? "null";
              ICadBody body = part.BodyByName(workSurfBodyName);
              AddBodyOccurrenceToView(namedView, part, body, acwOcc);
            }

            ReleaseComObject(workSurfBody);
          }
        }
      }

      ReleaseComObject(workSurfaces);

      MeshFeatureSets meshFeatureSets = partDefn.MeshFeatureSets;
      foreach (object obj in meshFeatureSets)
      {
        foreach (MeshFeature meshFeatureSetFeat in (MeshFeatureSet)obj)
        {
          if (!meshFeatureSetFeat.Suppressed)
          {
            MeshFeatureEntitiesEnumerator entities = meshFeatureSetFeat.Entities;
            foreach (MeshFeatureEntity meshFeatEntity in entities)
            {
              ICadBody body = part.BodyByName(meshFeatureSetFeat.Name);
              AddBodyOccurrenceToView(namedView, part, body, acwOcc);

              ReleaseComObject(meshFeatEntity);
            }

            ReleaseComObject(entities);
          }
        }
      }

      ReleaseComObject(meshFeatureSets);
    }

    /// <summary>
    /// Same as AddVisibleBodiesFromDefinition, except that the solid bodies come from the
    /// occurrence, matching BuildPartMeshGeometryFromOccurrence.
    /// </summary>
    private void AddVisibleBodiesFromOccurrence(ICadPart part, ComponentOccurrence invOcc, INamedView namedView, ICadComponentOccurrence acwOcc)
    {
      logger.Log(LogLevel.Debug, "View " + namedView.Name);

      SurfaceBodies surfaceBodies = invOcc.SurfaceBodies;
      foreach (SurfaceBody surfBody in surfaceBodies)
      {
        if (surfBody.Visible)
        {
          string surfBodyName = surfBody.Name ?? "null";
          ICadBody body = part.BodyByName(surfBodyName);

          AddBodyOccurrenceToView(namedView, part, body, acwOcc);
        }

        ReleaseComObject(surfBody);
      }

      ReleaseComObject(surfaceBodies);

      PartComponentDefinition partDefn = (PartComponentDefinition)invOcc.Definition;
      WorkSurfaces workSurfaces = partDefn.WorkSurfaces;
      foreach (WorkSurface workSurf in workSurfaces)
      {
        if (!workSurf.Suppressed)
        {
          foreach (SurfaceBody workSurfBody in workSurf.SurfaceBodies)
          {
            if (!workSurfBody.IsSolid && workSurfBody.Visible)
            {
              string workSurfBodyName = workSurfBody.Name ?? "null";
              ICadBody body = part.BodyByName(workSurfBodyName);
              AddBodyOccurrenceToView(namedView, part, body, acwOcc);
            }

            ReleaseComObject(workSurfBody);
          }
        }
      }

      ReleaseComObject(workSurfaces);

      MeshFeatureSets meshFeatureSets = partDefn.MeshFeatureSets;
      foreach (object obj in meshFeatureSets)
      {
        foreach (MeshFeature meshFeatureSetFeat in (MeshFeatureSet)obj)
        {
          if (!meshFeatureSetFeat.Suppressed)
          {
            MeshFeatureEntitiesEnumerator entities = meshFeatureSetFeat.Entities;
            foreach (MeshFeatureEntity meshFeatEntity in entities)
            {
              ICadBody body = part.BodyByName(meshFeatureSetFeat.Name);
              AddBodyOccurrenceToView(namedView, part, body, acwOcc);

              ReleaseComObject(meshFeatEntity);
            }

            ReleaseComObject(entities);
          }
        }
      }

      ReleaseComObject(meshFeatureSets);
    }

    /// <summary>
    /// Creates the GD&amp;T entity, renders its display geometry with a camera, reads its
    /// type-specific attributes and associations, and records it in annotationsDictionary.
    /// OverrideCamera, when set, takes the place of the camera search.
    /// </summary>
    private ICadGdtAnnotation ProcessSingleModelAnnotation(ModelAnnotation annot, ICadDagComponent component, ComponentOccurrence compOcc)
    {
      ICadGdtAnnotation gdt = CreateCadGdtAnnotation(annot, component);

      Camera camera = OverrideCamera ?? this.GetGlobalCameraThatDisplaysAnnot(annot, compOcc);
      this.RenderAnnotation(camera, annot, compOcc, ref gdt);

      this.ProcessDerivedAnnotationTypes(annot, ref gdt, component);

      MapInventor2SelmevexAnnotations(annot, gdt);

      return gdt;
    }

    private Matrix GetFullyResolvedTransform(ComponentOccurrence partOcc)
    {
      return partOcc.Transformation.Copy();
    }

    /// <summary>
    /// Searches design views and then document views for a camera, falling back to transientCamera.
    /// For an occurrence, the camera is copied into a new one and moved by the inverse of the
    /// occurrence transform; the shared camera itself is left unchanged.
    /// </summary>
    private Camera GetGlobalCameraThatDisplaysAnnot(ModelAnnotation annot, ComponentOccurrence partOcc)
    {
      // If all cameras are to be reused, the file can be searched for one that displays this particular
      // annotation and that one would be the best view to use.
      Camera camera = this.GetFirstCameraThatDisplaysAnnot(annot) ?? transientCamera;

      if (partOcc != null)
      {
        Matrix invMatrix = this.GetFullyResolvedTransform(partOcc);
        invMatrix.Invert();

        Camera cameraTransf = this.inventorApp.TransientObjects.CreateCamera();
        this.CopyCamera(camera, ref cameraTransf);

        this.TransformCamera(ref cameraTransf, invMatrix);

        return cameraTransf;
      }

      return camera;
    }


    /// <summary>
    /// Transforms eye, target and up vector by the matrix and writes them back to the camera.
    /// </summary>
    private void TransformCamera(ref Camera cameraTransf, Matrix transform)
    {
      Point eye = cameraTransf.Eye;
      eye.TransformBy(transform);

      Point target = cameraTransf.Target;
      target.TransformBy(transform);

      UnitVector up = cameraTransf.UpVector;
      up.TransformBy(transform);

      cameraTransf.Eye = eye;
      cameraTransf.Target = target;
      cameraTransf.UpVector = up;
    }

    private void CopyCamera(Camera camera, ref Camera cameraTransf)
    {
      cameraTransf.Eye = camera.Eye;
      cameraTransf.Target = camera.Target;
      cameraTransf.UpVector = camera.UpVector;
    }

    /// <summary>
    /// Activates each non-master representation in turn and returns the camera of the first one in
    /// which the annotation is visible. The last representation tried stays active; the view passes
    /// activate representations themselves afterwards.
    /// </summary>
    private Camera GetFirstCameraThatDisplaysAnnot(ModelAnnotation annot)
    {
      // Check DesignViewRepresentations first
      foreach (DesignViewRepresentation dvr in this.allValidTopLevelDesignViewRepresentations)
      {
        try
        {
          if (this.IsMasterView(dvr))
          {
            continue;
          }

          dvr.Activate();

          if (annot.Visible)
          {
            return dvr.Camera;
          }
        }
        catch (Exception)
        {
        }
      }
      // Then check views.
      return this.GetFirstCameraFromDocumentViews();
    }

    // The combination of name + reference key can exceed the 49 character name limit.
    // Ideally we use the HashCode of reference key + name, but we can only use "permanent" reference keys in the annotation reference key dictionary.
    private static string GetAnnotName(ModelAnnotation annot)
    {
      // The name is the published name plus the sum of the bytes in a 100-byte reference key
      // buffer. For example, published name Note1 with key bytes summing to 412 gives Note1-412.
      byte[] key = new byte[100];
      annot.GetReferenceKey(ref key, 0);

      uint hashCode = 0;
      foreach (byte c in key)
      {
        hashCode += c;
      }

      return GetAnnotPublishedName(annot) + "-" + hashCode;
    }

    // Names are what is shown to the user in 3D PDF Tree, however numbers are sometimes not unique
    private static string GetAnnotPublishedName(ModelAnnotation annot)
    {
      // Datum identifiers get their datum text appended; for example, Datum Identifier1 with datum
      // A becomes Datum Identifier1 (A).
      string annotName = annot.Name;

      if (annot.Type == ObjectTypeEnum.kModelDatumIdentifierObject)
      {
        ModelDatumIdentifier mdi = annot as ModelDatumIdentifier;
        annotName += " (" + mdi.Definition.DatumText + ")";
      }

      return annotName;
    }

    /// <summary>
    /// Processes each annotation of a component in turn. An exception is logged with the
    /// annotation's name, and the remaining annotations are still processed.
    /// </summary>
    private void ProcessModelAnnotations(ModelAnnotations annotations, ICadDagComponent component, ComponentOccurrence compOcc)
    {
      int count = 0;
      foreach (ModelAnnotation annot in annotations)
      {
        try
        {
          logger.Log(LogLevel.Debug, ++count + ") Type " + annot.Type);
          if (annot.Type == ObjectTypeEnum.kModelCompositeAnnotationObject)
          {
            this.ProcessCompositeModelAnnotation(annot, component, compOcc);
          }
          else
          {
            this.ProcessSingleModelAnnotation(annot, component, compOcc);
          }
        }
        catch (Exception ex)
        {
          logger.Log(LogLevel.Error, "Annotation '" + annot.Name + "' threw an exception: " + ex.Message);
        }
      }
    }

    /// <summary>
    /// The base annotation becomes the main entity. Child annotations not yet processed become
    /// further entities that copy the base's associations. All are tagged with the composite's name
    /// and mapped under the composite, so showing the composite shows every one of them.
    /// </summary>
    private void ProcessCompositeModelAnnotation(ModelAnnotation annot, ICadDagComponent component, ComponentOccurrence compOcc)
    {
      ModelCompositeAnnotation composite = (ModelCompositeAnnotation)annot;
      ICadGdtAnnotation gdt = this.ProcessSingleModelAnnotation(composite.Definition.BaseAnnotation, component, compOcc);
      gdt.AddImportedAttributeValue("compositeAnnotationOwner", composite.Name);

      MapInventor2SelmevexAnnotations(annot, gdt);

      foreach (ModelAnnotation childAnnot in composite.Definition.Annotations)
      {
        // Duplicate annotations may exist from ModelCompositeAnnotations
        if (AnnotationExists(childAnnot))
        {
          continue;
        }

        ICadGdtAnnotation gdtChild = this.ProcessSingleModelAnnotation(childAnnot, component, compOcc);
        gdtChild.AddImportedAttributeValue("compositeAnnotationOwner", composite.Name);

        foreach (CoreEntityId gdtAssociation in gdt.GdtAssociations)
        {
          gdtChild.AddGdtAssociation(gdtAssociation);
        }

        MapInventor2SelmevexAnnotations(annot, gdtChild);
      }
    }

    /// <summary>
    /// True when the annotation was recorded during the build pass.
    /// </summary>
    private static bool AnnotationExists(ModelAnnotation annot)
    {
      return annotationsDictionary.ContainsKey(annot);
    }

    /// <summary>
    /// Appends gdt to the list for annot, creating the list on first use.
    /// </summary>
    private static void MapInventor2SelmevexAnnotations(ModelAnnotation annot, ICadGdtAnnotation gdt)
    {
      if (!AnnotationExists(annot))
      {
        annotationsDictionary.Add(annot, new List<ICadGdtAnnotation>());
      }

      annotationsDictionary[annot].Add(gdt);
    }

    /// <summary>
    /// Unit vectors are not scaled, unlike points.
    /// </summary>
    private Vector3d ToVector3d(UnitVector invVec)
    {
      double x;
      double y;
      double z;

      double[] data = new double[3];
      invVec.GetUnitVectorData(ref data);

      x = data[0];
      y = data[1];
      z = data[2];

      return new Vector3d(x, y, z);
    }

    /// <summary>
    /// Reads x, y, z and multiplies them by ScaleFactor; for example, (100,0,50) becomes (1,0,0.5).
    /// </summary>
    private Vector3d ToPoint3d(Point invPt)
    {
      double x;
      double y;
      double z;

      double[] data = new double[3];
      invPt.GetPointData(ref data);

      x = data[0];
      y = data[1];
      z = data[2];

      return new Vector3d(x, y, z).ScaleInPlace(ScaleFactor);
    }

    /// <summary>
    /// This function captures the derived annotation types that either add additional data
    /// (such as the textual data in a note) or add additional geometric associations.
    /// </summary>
    private void ProcessDerivedAnnotationTypes(ModelAnnotation annot, ref ICadGdtAnnotation gdt, ICadDagComponent part)
    {
      // The listed types copy their values into imported attributes, and dimensions with two or
      // three intents add associations for each intent. Unlisted types add nothing. An exception
      // is logged, and the entity keeps whatever was added before it.
      try
      {
        // These are the obvious textual ones...
        switch (annot.Type)
        {
          case ObjectTypeEnum.kModelFeatureControlFrameObject:
          {
            ModelFeatureControlFrame fcf = annot as ModelFeatureControlFrame;
            gdt.AddImportedAttributeValue("AllAround", fcf.Definition.AllAround);
            gdt.AddImportedAttributeValue("TopNotes", fcf.Definition.TopNotes);
            this.AddGdtAssociations(annot, gdt, fcf.Definition.Intent, part);
            break;
          }

          case ObjectTypeEnum.kModelLeaderNoteObject:
          {
            ModelLeaderNote ald = annot as ModelLeaderNote;
            gdt.AddImportedAttributeValue("Text", ald.Definition.Text.Text);

            ModelLeaderNoteDefinition def = ald.Definition;
            this.AddGdtAssociations(annot, gdt, def.Intent, part);
            break;
          }

          case ObjectTypeEnum.kAngularModelDimensionObject:
          {
            AngularModelDimension emd = annot as AngularModelDimension;
            gdt.AddImportedAttributeValue("Text", emd.Definition.Text.Text);

            AngularModelDimensionDefinition def = (AngularModelDimensionDefinition)emd.Definition;
            this.AddGdtAssociations(annot, gdt, def.IntentOne, part);
            this.AddGdtAssociations(annot, gdt, def.IntentTwo, part);
            this.AddGdtAssociations(annot, gdt, def.IntentThree, part);
            break;
          }

          case ObjectTypeEnum.kRadiusModelDimensionObject:
          {
            RadiusModelDimension emd = annot as RadiusModelDimension;
            gdt.AddImportedAttributeValue("Text", emd.Definition.Text.Text);

            RadiusModelDimensionDefinition def = emd.Definition;
            this.AddGdtAssociations(annot, gdt, def.Intent, part);
            break;
          }

          case ObjectTypeEnum.kDiameterModelDimensionObject:
          {
            DiameterModelDimension emd = annot as DiameterModelDimension;
            gdt.AddImportedAttributeValue("Text", emd.Definition.Text.Text);

            DiameterModelDimensionDefinition def = emd.Definition;
            this.AddGdtAssociations(annot, gdt, def.Intent, part);
            break;
          }

          case ObjectTypeEnum.kLinearModelDimensionObject:
          {
            LinearModelDimension emd = annot as LinearModelDimension;
            gdt.AddImportedAttributeValue("Text", emd.Definition.Text.Text);

            LinearModelDimensionDefinition def = (LinearModelDimensionDefinition)emd.Definition;
            this.AddGdtAssociations(annot, gdt, def.IntentOne, part);
            this.AddGdtAssociations(annot, gdt, def.IntentTwo, part);
            break;
          }

          case ObjectTypeEnum.kModelDatumIdentifierObject:
          {
            ModelDatumIdentifier mdi = annot as ModelDatumIdentifier;
            gdt.AddImportedAttributeValue("DatumText", mdi.Definition.DatumText);
            this.AddGdtAssociations(annot, gdt, mdi.Definition.Intent, part);
            break;
          }

          case ObjectTypeEnum.kModelHoleThreadNoteObject:
          {
            ModelHoleThreadNote mhtn = annot as ModelHoleThreadNote;
            gdt.AddImportedAttributeValue("Text", mhtn.Definition.Text.Text);
            this.AddGdtAssociations(annot, gdt, mhtn.Definition.Intent, part);
            break;
          }

          case ObjectTypeEnum.kModelSurfaceTextureSymbolObject:
          {
            ModelSurfaceTextureSymbol mstn = annot as ModelSurfaceTextureSymbol;
            gdt.AddImportedAttributeValue("AdditionalProductionMethod", mstn.Definition.AdditionalProductionMethod);
            gdt.AddImportedAttributeValue("AdditionalRoughness", mstn.Definition.AdditionalRoughness);
            gdt.AddImportedAttributeValue("AdditionalSamplingLength", mstn.Definition.AdditionalSamplingLength);
            gdt.AddImportedAttributeValue("MachiningAllowance", mstn.Definition.MachiningAllowance);
            gdt.AddImportedAttributeValue("MaximumRoughness", mstn.Definition.MaximumRoughness);
            gdt.AddImportedAttributeValue("MinimumRoughness", mstn.Definition.MinimumRoughness);
            gdt.AddImportedAttributeValue("ProductionMethod", mstn.Definition.ProductionMethod);
            gdt.AddImportedAttributeValue("SamplingLength", mstn.Definition.SamplingLength);
            gdt.AddImportedAttributeValue("SurfaceWaviness", mstn.Definition.SurfaceWaviness);
            this.AddGdtAssociations(annot, gdt, mstn.Definition.Intent, part);
            break;
          }
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Annotation '" + annot.Name + "' threw an exception: " + ex.Message);
      }
    }

    /// <summary>
    /// Only face intents on parts produce associations. When the annotation belongs to a tolerance
    /// feature, each face of that feature is associated; otherwise only the intent face is. Faces
    /// are found through refKeyDict by part key, body name and transient key, so the part's mesh
    /// must already be built, and an unregistered face throws.
    /// </summary>
    private void AddGdtAssociations(ModelAnnotation annot, ICadGdtAnnotation gdt, GeometryIntent intent, ICadDagComponent component)
    {
      if (component is ICadPart)
      {
        ICadPart part = (ICadPart)component;
        if (intent.Geometry.Type == (int)ObjectTypeEnum.kFaceObject)
        {
          Face face = (Face)intent.Geometry;

          ModelToleranceFeature tol = annot.OwnedByToleranceFeature;
          FaceCollection faces = null;
          Face[] faceArray;
          if (tol != null)
          {
            faces = tol.AllFaces;
            faceArray = faces.Cast<Face>().ToArray();
          }
          else
          {
            faceArray = new[] { face };
          }

          ComponentKey partKey = this.GetPartKey(part);
          foreach (Face f in faceArray) // In rare cases, a single annot can have multiple intent faces
          {
            int pid = this.GetFacePidFromDictionary(GetRefKey(f), f.SurfaceBody, partKey);
            if (pid != -1)
            {
              CoreEntityId faceId = CoreEntityIdFactory.CreateCoreEntityId(part.FindFaceByPid(pid));
              gdt.AddGdtAssociation(faceId);
            }

            ReleaseComObject(f);
          }

          ReleaseComObject(faces);
          ReleaseComObject(tol);
        }
      }
    }

    /// <summary>
    /// Reverse lookup of importedParts by part Id. The part must already be registered by
    /// AddNewPart when annotations are processed, and FindOrCreatePart builds the mesh first to
    /// ensure that.
    /// </summary>
    private ComponentKey GetPartKey(ICadPart part)
    {
      foreach (KeyValuePair<string, ICadPart> kvpair in importedParts)
      {
        if (kvpair.Value.Id == part.Id)
        {
          return new ComponentKey(kvpair.Key);
        }
      }

      throw new Exception("No key found for part: " + part.PublishedName);
    }

    /// <summary>
    /// Converts the annotation's display geometry for the camera into primitives: first the
    /// vertices, then one line strip index list per vertex set, then the filled text and area
    /// triangles. With an occurrence, a geometry proxy of the annotation is used instead of the
    /// annotation itself.
    /// </summary>
    private void RenderAnnotation(Camera camera, ModelAnnotation annot, ComponentOccurrence compOcc, ref ICadGdtAnnotation gdt)
    {
      Primitives primitives = new Primitives();
      Color4f lineColor = new Color4f(0, 0, .1);

      // Annotations that are summoned from a ComponentOccurrence as opposed to a ComponentOccurrenceProxy
      // will be returned in coordinates which are NOT relative to the root of the bodies.

      // Primitives.Transform() is generally not as well tested, so we need to capture the visual representation at the
      // correct "occurrence scope" and we use geometry proxies rather than occurrences to retrieve the annotations.
      ModelAnnotation proxy;
      // CreateGeometryProxy returns the annotation in the occurrence's context.
      if (compOcc != null)
      {
        compOcc.CreateGeometryProxy(annot, out object geometryProxy);

        proxy = (ModelAnnotation)geometryProxy;
      }
      else
      {
        proxy = annot;
      }

      int lineCount = 0;
      int[] lineData = Array.Empty<int>();
      bool[] lineType = Array.Empty<bool>();
      int vertexSetCount = 0;
      int[] vertexSetVertexCount = Array.Empty<int>();
      int vertexCount = 0;
      double[] vertexCoords = Array.Empty<double>();

      proxy.GetDisplayGeometry(camera, out lineCount, out lineData, out lineType, out vertexSetCount, out vertexSetVertexCount, out vertexCount, out vertexCoords);

      // Vertices are added starting at index 0 of the new Primitives, so the strips below can use
      // running indices.
      for (int i = 0; i < vertexCount; i++)
      {
        primitives.AddVertex(
        (float)(vertexCoords[i * 3] * ScaleFactor),
        (float)(vertexCoords[i * 3 + 1] * ScaleFactor),
        (float)(vertexCoords[i * 3 + 2] * ScaleFactor));
      }

      {
        var pg = new PrimitiveGroup(PrimitiveType.LineStrip, lineColor);
        primitives.AddPrimitiveGroup(pg);
        int index = 0;
        // Vertex sets are consecutive runs; for example, counts [2,3] give strips [0,1] and
        // [2,3,4].
        for (int i = 0; i < vertexSetCount; i++)
        {
          List<int> indexList = new List<int>();

          int endIndex = index + vertexSetVertexCount[i];
          for (int j = index; j < endIndex; j++)
          {
            indexList.Add(j);
          }

          index = endIndex;
          primitives.AddVertexIndexList(pg, indexList);
        }
      }

      {
        // Fill triangles are appended after the line vertices, and MakeTrianglesFillPrimitiveGroup
        // offsets their indices by the current vertex count.
        int textVertexCount, textFacetCount, areaVertexCount, areaFacetCount;
        double[] textVertexCoords = Array.Empty<double>();
        double[] areaVertexCoords = Array.Empty<double>();
        int[] textVertexIndices = Array.Empty<int>();
        int[] areaVertexIndices = Array.Empty<int>();

        proxy.GetFilledAreaFacetsInfo(camera, out textVertexCount, out textFacetCount,
        out textVertexCoords, out textVertexIndices,
        out areaVertexCount, out areaFacetCount, out areaVertexCoords, out areaVertexIndices);

        MakeTrianglesFillPrimitiveGroup(primitives, textVertexCount, textVertexCoords, textVertexIndices, lineColor);
        MakeTrianglesFillPrimitiveGroup(primitives, areaVertexCount, areaVertexCoords, areaVertexIndices, lineColor);
      }

      // Final compression step prevents OutOfMemory or Exceptions from archiving many small PrimitiveGroups, Meshes, etc.
      primitives.Compress();

      gdt.VisualRepresentation = primitives;
    }

    /// <summary>
    /// Appends vertices and a triangle group whose indices are converted from Inventor's 1-based
    /// numbering and shifted by the current vertex count. For example, with 10 vertices already
    /// present, index 1 becomes 10 and index 3 becomes 12.
    /// </summary>
    private void MakeTrianglesFillPrimitiveGroup(Primitives primitives, int txtVertexCount, double[] txtVertexCoords, int[] txtVertexIndices, Color4f textColor)
    {
      PrimitiveGroup txtPg = new PrimitiveGroup(PrimitiveType.Triangles, textColor);

      int vertexIndex = primitives.VertexCount;
      for (int i = 0; i < txtVertexCount; i++)
      {
        primitives.AddVertex(
        (float)(txtVertexCoords[i * 3] * ScaleFactor),
        (float)(txtVertexCoords[i * 3 + 1] * ScaleFactor),
        (float)(txtVertexCoords[i * 3 + 2] * ScaleFactor));
      }

      var txtIndexList = new List<int>();
      foreach (int index in txtVertexIndices)
      {
        txtIndexList.Add(index - 1 + vertexIndex);
      }

      primitives.AddPrimitiveGroup(txtPg);
      primitives.AddVertexIndexList(txtPg, txtIndexList);
    }


    /// <summary>
    /// Copies each property of each set into the entity's imported attributes, except for two
    /// specific set and id pairs. The bulk GetPropertyInfo call is tried first; once it throws,
    /// per-property enumeration is used for this set and later ones.
    /// </summary>
    private void ProcessPropertySets(PropertySets propertySets, ICadEntity entity)
    {
      foreach (PropertySet propSet in propertySets)
      {
        string strSetName = propSet.InternalName;

        bool usedNewPropInfoApi = false;
        if (this.useNewPropertyInfoApi)
        {
          try
          {
            int[] propIds = new int[0];
            string[] propNames = new string[0];
            object[] propVals = new object[0];
            propSet.GetPropertyInfo(out propIds, out propNames, out propVals);

            for (int i = 0; i < propIds.Length; i++)
            {
              int propId = propIds[i];
              string propName = propNames[i];

              if (propName == null)
              {
                continue;
              }

              // Prop ID 17 is the URI unique ID which is unique on all parts.
              if (strSetName == "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}" && propId == 17)
              {
                continue;
              }

              // Prop ID 28 is the ThumbNail Preview which is unique on all parts.
              if (strSetName == "{32853F0F-3444-11D1-9E93-0060B03C1CA6}" && propId == 28)
              {
                continue;
              }

              entity.AddImportedAttributeValue(propName, propVals[i]);
            }

            usedNewPropInfoApi = true;
          }
          catch (Exception)
          {
            this.useNewPropertyInfoApi = false;
          }
        }

        if (!usedNewPropInfoApi)
        {
          foreach (Property prop in propSet)
          {
            int id = prop.PropId;

            // Prop ID 17 is the URI unique ID which is unique on all parts.
            // Prop ID 28 is the ThumbNail Preview which is unique on all parts.
            if (!(strSetName == "{F29F85E0-4FF9-1068-AB91-08002B27B3D9}" && id == 17) &&
                !(strSetName == "{32853F0F-3444-11D1-9E93-0060B03C1CA6}" && id == 28))
            {
              entity.AddImportedAttributeValue(prop.Name, prop.Value);
            }

            ReleaseComObject(prop);
          }
        }

        ReleaseComObject(propSet);
      }
    }

    /// <summary>
    /// Creates the root assembly and its instance, then recurses into each unexcluded, unsuppressed
    /// occurrence that has a resolvable name, and finally builds the views. Each occurrence is
    /// released after its subtree is done.
    /// </summary>
    private void BuildFromAssemblyDocument(AssemblyDocument assyDoc, ICadDocument cadDocument, int importActionId)
    {
      AssemblyComponentDefinition assyDefn = assyDoc.ComponentDefinition;
      this.topLevelAssyDefn = assyDefn;

      ComponentKey assyKey = this.GetComponentKeyFromAssemblyDoc(assyDoc);

      ICadAssembly rootAssy = this.CreateAssembly(cadDocument, importActionId, assyDefn, assyDoc.DisplayName, assyKey, null);
      CreateNewInstance(cadDocument, importActionId, cadDocument.GetProduct().RootAssembly, new Matrix4x4(), rootAssy, assyDoc.DisplayName);

      ComponentOccurrences occs = assyDefn.Occurrences;
      logger.Log(LogLevel.Debug, "Num occurrences: " + occs.Count);

      double tessellationTol = this.preferences.FacetTolerance;

      foreach (ComponentOccurrence occ in occs)
      {
        // Occurrences without a referenced file name are skipped, since their name and key would
        // be empty.
        if (occ.Excluded || occ.Suppressed || GetComponentName(occ) == "")
        {
          continue;
        }

        if (occ.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
          this.TraverseAssembly(cadDocument, importActionId, occ, rootAssy, true);
        }
        else
        {
          this.TraversePart(cadDocument, importActionId, occ, rootAssy, true);
        }

        ReleaseComObject(occ);
      }

      this.ProcessAssemblyDesignViewRepresentations(assyDefn, rootAssy);

      ReleaseComObject(occs);
    }

    /// <summary>
    /// Adds the BOM structure as text and the document's full file name as attributes. A failure is
    /// logged without stopping the build.
    /// </summary>
    private void AddExtraAttributes(ICadDagComponent component, ComponentDefinition componentDefinition)
    {
      try
      {
        BOMStructureEnum bomStructure = componentDefinition.BOMStructure;
        string bomStructureString;
        switch (bomStructure)
        {
          case BOMStructureEnum.kDefaultBOMStructure:
            bomStructureString = "Default";
            break;
          case BOMStructureEnum.kNormalBOMStructure:
            bomStructureString = "Normal";
            break;
          case BOMStructureEnum.kPhantomBOMStructure:
            bomStructureString = "Phantom";
            break;
          case BOMStructureEnum.kReferenceBOMStructure:
            bomStructureString = "Reference";
            break;
          case BOMStructureEnum.kPurchasedBOMStructure:
            bomStructureString = "Purchased";
            break;
          case BOMStructureEnum.kInseparableBOMStructure:
            bomStructureString = "Inseparable";
            break;
          case BOMStructureEnum.kVariesBOMStructure:
            bomStructureString = "Varies";
            break;
          default:
            bomStructureString = "Unknown";
            break;
        }

        component.AddImportedAttributeValue("BOM Structure", bomStructureString);

        Inventor.Document invDoc = componentDefinition.Document;
        if (invDoc != null)
        {
          component.AddImportedAttributeValue("Document Filename", invDoc.FullFileName);
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Unable to retrieve extra attribute data: " + ex.Message);
      }
    }

    /// <summary>
    /// Builds or reuses the part for an occurrence. An instance is added only when the parent
    /// assembly was newly created, because a reused parent already has its instances.
    /// </summary>
    private void TraversePart(ICadDocument cadDocument, int importActionId, ComponentOccurrence partOcc, ICadAssembly parentAssy, bool isNewParentAssy)
    {
      PartComponentDefinition partDefn;
      try
      {
        partDefn = (PartComponentDefinition)partOcc.Definition;
      }
      catch (Exception)
      {
        logger.Log(LogLevel.Warning, "Missing part definition on occurrence " + partOcc.Name);
        return;
      }

      // The component name is the referenced file name without extension, and the key may include
      // the occurrence's hash code when the occurrence is unique.
      ICadPart part = this.FindOrCreatePart(cadDocument, importActionId, partDefn, this.GetComponentName(partOcc), this.GetComponentKeyFromOccurrence(partOcc), partOcc, preferences);
      if (isNewParentAssy)
      {
        CreateNewInstance(cadDocument, importActionId, parentAssy, this.GetSubOccurrenceMatrix4x4(partOcc), part, partOcc.Name);
      }
    }

    private ComponentKey GetComponentKeyFromAssemblyDoc(AssemblyDocument assyDoc)
    {
      return new ComponentKey(assyDoc.FullFileName);
    }

    private ComponentKey GetComponentKeyFromPartDoc(PartDocument partDoc)
    {
      return new ComponentKey(partDoc.FullFileName);
    }

    private class ComponentKey
    {
      private readonly string value;

      public ComponentKey(string value)
      {
        this.value = value;
      }

      public override string ToString() => this.value;
    }

    /**
   * Retrieves file path from ReferencedDocumentDescriptor, which isn't available
   * if source part is unsaved or in corrupt state.
   */
    private string GetFullDocumentNameFromOccurrence(ComponentOccurrence compOcc)
    {
      // Both a null descriptor and an exception give an empty string, which callers treat as an
      // occurrence to skip.
      try
      {
        if (compOcc.ReferencedDocumentDescriptor == null) // Corrupt part
        {
          return "";
        }

        return compOcc.ReferencedDocumentDescriptor.FullDocumentName;
      }
      catch (Exception)  // Unsaved part
      {
        return "";
      }
    }

    /// <summary>
    /// An occurrence considered unique gets a space and its hash code appended, so it builds its
    /// own part; for example, a path ending in Bolt.ipt becomes that path followed by a space and a
    /// number. Other occurrences of the same file share the path key and reuse one part.
    /// </summary>
    private ComponentKey GetComponentKeyFromOccurrence(ComponentOccurrence compOcc)
    {
      string compOccKey = this.GetFullDocumentNameFromOccurrence(compOcc);

      if (!string.IsNullOrEmpty(compOccKey) && this.IsOccurrenceUnique(compOcc))
      {
        compOccKey = compOccKey + " " + compOcc.GetHashCode();
      }

      return new ComponentKey(compOccKey);
    }

    /// <summary>
    /// For example, Bolt.ipt&lt;Default&gt; becomes Bolt. An empty name stays empty.
    /// </summary>
    private string GetComponentName(ComponentOccurrence compOcc)
    {
      string compOccKey = this.GetFullDocumentNameFromOccurrence(compOcc);

      if (!string.IsNullOrEmpty(compOccKey))
      {
        int view = compOccKey.IndexOf('<');

        compOccKey = view == -1 ? compOccKey : compOccKey.Substring(0, view);
        return System.IO.Path.GetFileNameWithoutExtension(compOccKey);
      }

      return compOccKey;
    }

    /// <summary>
    /// A body override, an appearance override, a component occurrence appearance, or enabled
    /// occurrence property sets each mark the occurrence as unique.
    /// </summary>
    private bool IsOccurrenceUnique(ComponentOccurrence compOcc)
    {
      return compOcc.HasBodyOverride ||
        compOcc.AppearanceSourceType == AppearanceSourceTypeEnum.kOverrideAppearance ||
        compOcc.AppearanceSourceType == AppearanceSourceTypeEnum.kComponentOccurrenceAppearance ||
        this.AreOccurrencePropertySetsEnabled(compOcc);
    }

    /// <summary>
    /// Proxies are unwrapped to their native occurrence before the flag is read. An exception turns
    /// the API off and gives false.
    /// </summary>
    private bool AreOccurrencePropertySetsEnabled(ComponentOccurrence compOcc)
    {
      if (this.useOccurrencePropertySetApi)
      {
        try
        {
          // createOccurrencePropertySets includes instance level attributes in proxy components.
          // NOTE: This implies different part occurrences that have different instance-level attributes will be considered unique.
          if (compOcc is ComponentOccurrenceProxy)
          {
            var proxy = compOcc as ComponentOccurrenceProxy;
            return proxy.NativeObject.OccurrencePropertySetsEnabled;
          }
          else
          {
            return compOcc.OccurrencePropertySetsEnabled;
          }
        }
        catch
        {
          this.useOccurrencePropertySetApi = false;
        }
      }

      return false;
    }

    private PropertySets GetOccurrencePropertySets(ComponentOccurrence compOcc)
    {
      if (compOcc is ComponentOccurrenceProxy)
      {
        var proxy = compOcc as ComponentOccurrenceProxy;
        return proxy.NativeObject.OccurrencePropertySets;
      }
      else
      {
        return compOcc.OccurrencePropertySets;
      }
    }

    /// <summary>
    /// Resolves the assembly for an occurrence by key and creates it if it is new. An instance is
    /// added only under a newly created parent, and the children are then traversed. Children of a
    /// reused assembly are still visited, but they add no instances.
    /// </summary>
    private void TraverseAssembly(ICadDocument cadDocument, int importActionId, ComponentOccurrence assyOcc, ICadAssembly parentAssy, bool isNewParentAssy)
    {
      AssemblyComponentDefinition assyDefn;
      try
      {
        Inventor.ComponentDefinition comDef = assyOcc.Definition;
        logger.Log(LogLevel.Debug, "Type " + comDef.Type);
        assyDefn = (AssemblyComponentDefinition)assyOcc.Definition;
      }
      catch (Exception)
      {
        logger.Log(LogLevel.Error, "Missing assembly definition on occurrence " + assyOcc.Name);
        return;
      }

      ComponentKey assyKey;
      ICadAssembly assy;
      string assyName = FindFlexibleOrActivePositionalAssembly(assyOcc, out assyKey, out assy);

      bool isNewAssembly = assy == null;
      if (isNewAssembly)
      {
        assy = this.CreateAssembly(cadDocument, importActionId, assyDefn, assyName, assyKey, assyOcc);
      }

      if (isNewParentAssy)
      {
        CreateNewInstance(cadDocument, importActionId, parentAssy, this.GetSubOccurrenceMatrix4x4(assyOcc), assy, assyOcc.Name);
      }

      // Sub-occurrences are held in a list so their COM wrappers stay alive during the recursion.
      List<ComponentOccurrence> invOccurrences = new List<ComponentOccurrence>();

      foreach (ComponentOccurrence oc in assyOcc.SubOccurrences)
      {
        invOccurrences.Add(oc);
      }

      foreach (ComponentOccurrence occ in invOccurrences)
      {
        if (occ.Excluded || occ.Suppressed || GetComponentName(occ) == "")
        {
          continue;
        }

        if (occ.DefinitionDocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
          this.TraverseAssembly(cadDocument, importActionId, occ, assy, isNewAssembly);
        }
        else
        {
          this.TraversePart(cadDocument, importActionId, occ, assy, isNewAssembly);
        }

        ReleaseComObject(occ);
      }

      foreach (object obj in assyOcc.SubOccurrences)
      {
        ReleaseComObject((ComponentOccurrence)obj);
      }
    }

    /// <summary>
    /// The key is the occurrence key, plus the positional representation name when it is not
    /// Master, plus a counter suffix when the occurrence is flexible. For example, Frame.iam with
    /// representation Open, flexible, and counter 3 gives Frame.iam : Open : Flexible_3.
    /// </summary>
    private string FindFlexibleOrActivePositionalAssembly(ComponentOccurrence assyOcc, out ComponentKey assyKey, out ICadAssembly assy)
    {
      string assyName = GetComponentName(assyOcc);

      // Logical/accurate part occurrence comparisons:
      // 1) PartDoc.FullDocumentName (Equivalent)
      // 2) CompoOcc.ReferencedDocumentDescriptor.FullName (Partial Match: Same PartDoc: Might have different ActivePositionalRepresentation/Suppressed/Occ/Graphical/Edits/MBD States)
      // 3) ComponentOccurrence.AllReferencedOccurrence  (Something wasn't equivalent)

      assyKey = this.GetComponentKeyFromOccurrence(assyOcc);
      if (assyOcc.ActivePositionalRepresentation != "Master")
      {
        assyKey = new ComponentKey(assyKey + " : " + assyOcc.ActivePositionalRepresentation);
      }

      if (assyOcc.Flexible)
      {
        assyKey = new ComponentKey(assyKey + " : Flexible_" + flexibleAssemblyCounter++);
      }

      assy = this.FindAssemblyByKey(assyKey);
      return assyName;
    }

    /// <summary>
    /// Builds and registers a new assembly with its attributes, document and occurrence property
    /// sets, annotations, and supplemental geometry according to the scope. It throws if the key is
    /// already registered, so callers check with FindAssemblyByKey first.
    /// </summary>
    private ICadAssembly CreateAssembly(ICadDocument cadDocument, int importActionId, AssemblyComponentDefinition assyDef, string assyName, ComponentKey assyKey, ComponentOccurrence compOcc)
    {
      ICadAssembly assy = this.FindAssemblyByKey(assyKey);
      if (assy != null)
      {
        throw new Exception("CreateAssembly already visited");
      }

      logger.Log(LogLevel.Debug, "Processing assembly: " + assyName);

      assy = cadDocument.GetProduct().CreateCadAssembly();
      assy.Name = SanitizeName(string.Copy(assyName));
      assy.ResetPublishedName(SanitizeName(string.Copy(assyName)));
      assy.ActionId = importActionId;

      this.AddNewAssembly(assyKey, assy);
      this.AddExtraAttributes(assy, (ComponentDefinition)assyDef);

      AssemblyDocument assyDoc = (AssemblyDocument)assyDef.Document;
      this.ProcessPropertySets(assyDoc.PropertySets, assy);

      if (compOcc != null && this.AreOccurrencePropertySetsEnabled(compOcc))
      {
        this.ProcessPropertySets(this.GetOccurrencePropertySets(compOcc), assy);
      }

      if (this.useNewAssemblyModelAnnotationsApi)
      {
        try
        {
          this.ProcessModelAnnotations(assyDef.ModelAnnotations, assy, compOcc);
        }
        catch (Exception)
        {
          this.useNewAssemblyModelAnnotationsApi = false;
        }
      }

      // EntireFile imports supplemental geometry for every assembly; EntireModel imports it only
      // for the top-level one.
      if (this.preferences.SupplementalGeometryImportScope == EScope.EntireFile ||
          (this.preferences.SupplementalGeometryImportScope == EScope.EntireModel && this.IsTopLevel(assyDef)))
      {
        WorkPlanes workPlanes = assyDef.WorkPlanes;
        WorkAxes workAxes = assyDef.WorkAxes;
        WorkPoints workPoints = assyDef.WorkPoints;
        PlanarSketches sketches = assyDef.Sketches;

        this.ProcessSupplementalGeometryFromWorkItems(workPlanes, workAxes, workPoints, assy);
        this.ProcessSupplementalGeometryFromSketches(sketches, null, assy);

        ReleaseComObject(workPlanes);
        ReleaseComObject(workAxes);
        ReleaseComObject(workPoints);
        ReleaseComObject(sketches);
      }

      return assy;
    }

    /// <summary>
    /// Null when no assembly is registered under this key.
    /// </summary>
    private ICadAssembly FindAssemblyByKey(ComponentKey assyKey)
    {
      if (!importedAssemblies.ContainsKey(assyKey.ToString()))
      {
        return null;
      }

      return importedAssemblies[assyKey.ToString()];
    }

    /// <summary>
    /// Creates an instance of the component under parentAssy with the given transform, using the
    /// instance name as both name and published name.
    /// </summary>
    private void CreateNewInstance(ICadDocument cadDocument, int importActionId, ICadAssembly parentAssy, Matrix4x4 matrix, ICadDagComponent component, string instanceName)
    {
      ICadInstance instance = cadDocument.GetProduct().CreateCadInstance();
      instance.ReferencedEntity = component;
      instance.Name = instance.PublishedName = SanitizeName(instanceName);

      instance.SetTransform(matrix);

      instance.ActionId = importActionId;

      parentAssy.AddInstance(instance);
    }

    /// <summary>
    /// Returns the part registered under partKey, or builds one. Mesh building registers the part
    /// before its annotations are processed, which GetPartKey depends on.
    /// </summary>
    private ICadPart FindOrCreatePart(ICadDocument cadDocument, int importActionId, PartComponentDefinition partDefn, string partName, ComponentKey partKey, ComponentOccurrence partOcc, InventorAdvancedFileFormatImportPreferences preferences)
    {
      ICadPart part = this.FindPartByKey(partKey);
      if (part != null)
      {
        return part;
      }

      logger.Log(LogLevel.Debug, "Processing part: " + partName);
      PartDocument partDoc = (PartDocument)partDefn.Document;

      // An occurrence with occurrence graphics or a body override is tessellated from its own
      // bodies. The single-part read, and occurrences on older versions without an override, use
      // the definition.
      if (partOcc != null && (useOccurrenceGraphics || partOcc.HasBodyOverride) )
      {
        this.BuildPartMeshGeometryFromOccurrence(cadDocument, importActionId, partOcc, partDefn, partName, partKey, preferences, out part);
      }
      else
      {
        this.BuildPartMeshGeometryFromDefinition(cadDocument, importActionId, partDefn, partName, partKey, preferences, out part);
      }

      this.AddExtraAttributes(part, (ComponentDefinition)partDefn);
      this.ProcessPropertySets(partDoc.PropertySets, part);

      if (partOcc != null && this.AreOccurrencePropertySetsEnabled(partOcc))
      {
        this.ProcessPropertySets(this.GetOccurrencePropertySets(partOcc), part);
      }

      this.ProcessModelAnnotations(partDefn.ModelAnnotations, part, partOcc);

      if (this.preferences.SupplementalGeometryImportScope == EScope.EntireFile ||
          (this.preferences.SupplementalGeometryImportScope == EScope.EntireModel && this.IsTopLevel(partDefn)))
      {
        this.ProcessSupplementalGeometryFromWorkItems(partDefn.WorkPlanes, partDefn.WorkAxes, partDefn.WorkPoints, part);
        this.ProcessSupplementalGeometryFromSketches(partDefn.Sketches, partDefn.Sketches3D, part);
      }
      return part;
    }

    private bool IsTopLevel(PartComponentDefinition partDefn)
    {
      return this.topLevelPartDefn == partDefn;
    }

    private bool IsTopLevel(AssemblyComponentDefinition assyDefn)
    {
      return this.topLevelAssyDefn == assyDefn;
    }

    /// <summary>
    /// Tessellates each body from SurfaceBodies, each non-solid body of unsuppressed work surfaces,
    /// and each entity of unsuppressed mesh features into named bodies, numbering faces
    /// consecutively across them. A failure is logged, and the bodies added so far are kept. A part
    /// with bodies gets a signature and one without is quarantined; either way it is registered
    /// under partKey.
    /// </summary>
    private void BuildPartMeshGeometryFromDefinition(ICadDocument cadDocument, int importActionId, PartComponentDefinition partDefn, string partName,
                                                       ComponentKey partKey, InventorAdvancedFileFormatImportPreferences preferences, out ICadPart part)
    {
      part = cadDocument.GetProduct().CreateCadPart();
      part.Name = string.Copy(SanitizeName(partName));
      part.ResetPublishedName(string.Copy(SanitizeName(partName)));
      part.ActionId = importActionId;

      // Shared across bodies so that face pids are unique within the part: 500 for the first face,
      // 501 for the next, and so on.
      int faceIndex = 0;

      try
      {
        SurfaceBodies surfaceBodies = partDefn.SurfaceBodies;
        foreach (SurfaceBody body in surfaceBodies)
        {
          // At this level, the body must be the Feature body (each feature will be its own body so we can save it to XLSX purge file)
          PartMesh partMesh = this.GetPartMeshFromBody(body, preferences, ref faceIndex, partKey);
          // IsSolid decides between the solid and sheet mesh types.
          partMesh.PartMeshType = body.IsSolid ? PartMeshType.Solid : PartMeshType.Sheet;

          {
            string bodyName = body.Name ?? "null";
            part.AddNamedBodyWithoutFacePidOffsets(partMesh, bodyName);
          }

          ReleaseComObject(body);
        }

        ReleaseComObject(surfaceBodies);

        {
          WorkSurfaces workSurfaces = partDefn.WorkSurfaces;
          foreach (WorkSurface workSurfEnum in workSurfaces)
          {
            if (!workSurfEnum.Suppressed)
            {
              foreach (SurfaceBody workSurf in workSurfEnum.SurfaceBodies)
              {
                if (!workSurf.IsSolid) // SheetBody is a temporary hack. Inventor SheetBodies also return IsSolid TRUE!
                {
                  PartMesh partMesh = this.GetPartMeshFromBody(workSurf, preferences, ref faceIndex, partKey);
                  partMesh.PartMeshType = PartMeshType.Sheet;

                  {
                    string bodyName = workSurf.Name ?? "null";
                    part.AddNamedBodyWithoutFacePidOffsets(partMesh, bodyName);
                  }
                }

                ReleaseComObject(workSurf);
              }
            }

            ReleaseComObject(workSurfaces);
          }

          {
            MeshFeatureSets meshFeatureSets = partDefn.MeshFeatureSets;
            foreach (object obj in meshFeatureSets)
            {
              foreach (MeshFeature mesh in (MeshFeatureSet)obj)
              {
                if (!mesh.Suppressed)
                {
                  MeshFeatureEntitiesEnumerator entities = mesh.Entities;
                  foreach (MeshFeatureEntity meshEntity in entities)
                  {
                    PartMesh partMesh = this.GetPartMeshFromMeshFeature(meshEntity, faceIndex++);
                    partMesh.PartMeshType = PartMeshType.Sheet;
                    part.AddNamedBodyWithoutFacePidOffsets(partMesh, mesh.Name);

                    ReleaseComObject(meshEntity);
                  }

                  ReleaseComObject(entities);
                }
              }
            }

            ReleaseComObject(meshFeatureSets);
          }
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Exception building definition geometry of part " + partName + " : " + ex.Message);
      }

      if (part.ModifiableBodiesCount > 0)
      {
        part.BuildPartSignatureFromBodies();
      }
      else
      {
        // STEP translation needs bodies that don't move after translation.
        // This is a risk for Inventor API because xforms are determined later and the algorithms cannot handle duplicate body names.
        part.QuarantineDudPart();
      }

      this.AddNewPart(partKey, part);
    }

    /// <summary>
    /// Like BuildPartMeshGeometryFromDefinition, but the solid bodies come from the occurrence, and
    /// work surface bodies and mesh entities are turned into proxies in the occurrence's context.
    /// The occurrence's matrix is stored as the placement for this part key, and
    /// GetSubOccurrenceMatrix4x4 later divides it back out.
    /// </summary>
    private void BuildPartMeshGeometryFromOccurrence(ICadDocument cadDocument, int importActionId, ComponentOccurrence partOcc, PartComponentDefinition partDefn, string partName,
                                                       ComponentKey partKey, InventorAdvancedFileFormatImportPreferences preferences, out ICadPart part)
    {
      part = cadDocument.GetProduct().CreateCadPart();
      part.Name = string.Copy(SanitizeName(partName));
      part.ResetPublishedName(string.Copy(SanitizeName(partName)));
      part.ActionId = importActionId;

      int faceIndex = 0;

      try
      {
        SurfaceBodies surfaceBodies = partOcc.SurfaceBodies;
        foreach (SurfaceBody body in surfaceBodies)
        {
          // At this level, the body must be the Feature body (each feature will be its own body so we can save it to XLSX purge file)
          PartMesh partMesh = this.GetPartMeshFromBody(body, preferences, ref faceIndex, partKey);
          partMesh.PartMeshType = body.IsSolid ? PartMeshType.Solid : PartMeshType.Sheet;

          {
            string bodyName = body.Name ?? "null";
            part.AddNamedBodyWithoutFacePidOffsets(partMesh, bodyName);
          }

          ReleaseComObject(body);
        }

        ReleaseComObject(surfaceBodies);

        {
          WorkSurfaces workSurfaces = partDefn.WorkSurfaces;
          foreach (WorkSurface workSurfEnum in workSurfaces)
          {
            if (!workSurfEnum.Suppressed)
            {
              foreach (SurfaceBody workSurf in workSurfEnum.SurfaceBodies)
              {
                if (!workSurf.IsSolid) // SheetBody is a temporary hack. Inventor SheetBodies also return IsSolid TRUE!
                {
                  {
                    // Proxying the work surface body gives its facets in the occurrence's context,
                    // like the occurrence's own bodies above.
                    partOcc.CreateGeometryProxy(workSurf, out object geometryProxy);

                    SurfaceBody proxy = (SurfaceBody)geometryProxy;

                    PartMesh partMesh = this.GetPartMeshFromBody(proxy, preferences, ref faceIndex, partKey);
                    partMesh.PartMeshType = PartMeshType.Sheet;

                    string bodyName = workSurf.Name ?? "null";
                    part.AddNamedBodyWithoutFacePidOffsets(partMesh, bodyName);
                  }
                }

                ReleaseComObject(workSurf);
              }
            }

            ReleaseComObject(workSurfaces);
          }

          {
            MeshFeatureSets meshFeatureSets = partDefn.MeshFeatureSets;
            foreach (object obj in meshFeatureSets)
            {
              foreach (MeshFeature mesh in (MeshFeatureSet)obj)
              {
                if (!mesh.Suppressed)
                {
                  MeshFeatureEntitiesEnumerator entities = mesh.Entities;
                  foreach (MeshFeatureEntity meshEntity in entities)
                  {
                    {
                      partOcc.CreateGeometryProxy(meshEntity, out object geometryProxy);

                      MeshFeatureEntity proxy = (MeshFeatureEntity)geometryProxy;

                      PartMesh partMesh = this.GetPartMeshFromMeshFeature(proxy, faceIndex++);
                      partMesh.PartMeshType = PartMeshType.Sheet;

                      part.AddNamedBodyWithoutFacePidOffsets(partMesh, mesh.Name);
                    }

                    ReleaseComObject(meshEntity);
                  }

                  ReleaseComObject(entities);
                }
              }
            }

            ReleaseComObject(meshFeatureSets);
          }
        }
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Exception building occurrence geometry of part " + partName + " : " + ex.Message);
      }

      if (part.ModifiableBodiesCount > 0)
      {
        part.BuildPartSignatureFromBodies();
      }
      else
      {
        // STEP translation needs bodies that don't move after translation.
        // This is a risk for Inventor API because xforms are determined later and the algorithms cannot handle duplicate body names.
        part.QuarantineDudPart();
      }

      this.AddNewPart(partKey, part);

      // Dictionary.Add throws if a placement was already stored under this key.
      partMeshPlacementMatrices.Add(partKey.ToString(), this.GetMatrix4x4(partOcc));
    }

    /// <summary>
    /// Add throws on a duplicate key, so FindOrCreatePart looks the key up first.
    /// </summary>
    private void AddNewPart(ComponentKey partKey, ICadPart part)
    {
      importedParts.Add(partKey.ToString(), part);
    }

    private void AddNewAssembly(ComponentKey assyKey, ICadAssembly assy)
    {
      importedAssemblies.Add(assyKey.ToString(), assy);
    }

    /// <summary>
    /// Converts one mesh feature entity into a single face. Positions are scaled, 1-based position
    /// and normal indices become 0-based, and each run of three vertex slots forms a triangle. For
    /// example, 6 coordinate indices give 2 triangles using slots 0,1,2 and 3,4,5.
    /// </summary>
    private PartMesh GetPartMeshFromMeshFeature(MeshFeatureEntity mfEntity, int faceIndex)
    {
      PartMesh partMesh = new PartMesh();
      double[] coordSet;
      int[] coordIndices;
      int[] normalIndices;
      double[] normalSet = new double[0];
      coordSet = new double[0];
      coordIndices = new int[0];
      normalIndices = new int[0];

      mfEntity.CoordinateIndexSet.GetIndices(ref coordIndices);
      mfEntity.CoordinateSet.GetCoordinates(ref coordSet);
      mfEntity.NormalIndexSet.GetIndices(ref normalIndices);
      mfEntity.NormalSet.GetNormals(ref normalSet);
      {
        for (int i = 0; i < coordSet.Length / 3; i++)
        {
          partMesh.PositionList.Add(new Coords3f((float)(coordSet[3 * i] * ScaleFactor), (float)(coordSet[3 * i + 1] * ScaleFactor), (float)(coordSet[3 * i + 2] * ScaleFactor)));
        }
      }

      {
        for (int i = 0; i < coordIndices.Length; i++)
        {
          partMesh.Vertex2PositionMap.Add(coordIndices[i] - 1);
        }
      }

      {
        for (int i = 0; i < normalSet.Length / 3; i++)
        {
          partMesh.NormalList.Add(new Coords3f((float)normalSet[3 * i], (float)normalSet[3 * i + 1], (float)normalSet[3 * i + 2]));
        }
      }

      {
        for (int i = 0; i < normalIndices.Length; i++)
        {
          partMesh.Vertex2NormalMap.Add(normalIndices[i] - 1);
        }
      }

      TriStripFace face = new TriStripFace();
      face.FacePid = this.GetFacePidFromFaceIndex(faceIndex++); // Inventor ints are 1 based up to numFaces.
      partMesh.AddFace(face);
      {
        int numFaces = coordIndices.Length / 3;

        for (int i = 0; i < numFaces; i++)
        {
          TriStrip stripData = new TriStrip();
          stripData.vertexList.Add(3 * i);
          stripData.vertexList.Add((3 * i) + 1);
          stripData.vertexList.Add((3 * i) + 2);
          face.StripData.Add(stripData);
        }
      }

      return partMesh;
    }

    private ICadPart FindPartByKey(ComponentKey componentKey)
    {
      if (!importedParts.ContainsKey(componentKey.ToString()))
      {
        return null;
      }

      return importedParts[componentKey.ToString()];
    }

    /// <summary>
    /// Looks for Inventor in this order: the running object table when called from Inventor, then
    /// any running instance, then (when called from Inventor) a helper COM object that creates one,
    /// and finally a hidden, silent instance created by ProgID. started is true only when one of
    /// the two creating steps succeeded.
    /// </summary>
    private static IOutputArgs StartInventor(bool calledFromInventor, out Inventor.Application invApp, out bool started)
    {
      IOutputArgs outputArgs = new CoreOutputArgs();

      invApp = null;
      started = false;

      if (calledFromInventor)
      {
        // The data exchange plugin is wrapped now, because plugins are a PITA to version. Allows users to build it everytime they upgrade selmevex9, rather than every version of inventor.
        // If we are running in Inventor and we cannot find the object, don't kick off a new process and return something else that isn't the RapidTools or Inventor plugin.
        {
          if (FindInventorInRot(out invApp, outputArgs))
          {
            return outputArgs;
          }
        }
      }

      // If we are not running inside Data Exchange plugin, or if we cannot find Inventor process in the ROT, create an external process or find an existing Inventor process.
      try
      {
        invApp = (Inventor.Application)Marshal.GetActiveObject("Inventor.Application");
        outputArgs.Success = true;
      }
      catch (Exception)
      {
        try
        {
          if (!calledFromInventor)
          {
            // Jumps straight to the ProgID attempt below when this process was not launched by
            // Inventor.
            throw new Exception("Don't try to start LT, fall into the catch block below.");
          }

          // KLUDGE: Developed because GetTypeFromProgID("Inventor.Application"); was
          // not able to find 2014 and prior versions of inventor.  This CLSID is well know and
          // available to all. We may need to keep with this implementation.
          Type programIdType = Marshal.GetTypeFromCLSID(new Guid("E1C85E9F-60B2-4007-80C3-2C5E09474C3B"));
          RxInventorUtilitiesInterop.Utilities rxU = (RxInventorUtilitiesInterop.Utilities)Activator.CreateInstance(programIdType);
          invApp = rxU.CreateApplication("LT=YOUR_LT_CODE");
          outputArgs.Success = true;
          outputArgs.ErrorMessage = "";
          started = true;
        }
        catch (Exception ex)
        {
          outputArgs.ErrorMessage = ex + "\nUnable to start Inventor";

          try
          {
            Type programIdType = Type.GetTypeFromProgID("Inventor.Application");
            invApp = (Inventor.Application)Activator.CreateInstance(programIdType);
            invApp.Visible = false;
            invApp.SilentOperation = true;
            outputArgs.Success = true;
            outputArgs.ErrorMessage = "";
            started = true;
          }
          catch (Exception startException)
          {
            outputArgs.ErrorMessage = startException + "\nUnable to get or start Inventor";

          }
        }
      }

      return outputArgs;
    }

    /// <summary>
    /// First binds an object registered under a fixed item moniker name. Failing that, it walks the
    /// running object table for entries whose display name contains .ipt or .iam and takes the
    /// parent application of the first such document. Errors are swallowed and leave invApp null,
    /// and result.Success is set only when an application is found.
    /// </summary>
    private static bool FindInventorInRot(out Inventor.Application invApp, IOutputArgs result)
    {
      invApp = null;

      try
      {
        GetRunningObjectTable(0, out IRunningObjectTable rot);
        if (rot != null)
        {
          // "CreateInventorEntityReferenceForThisDocument()" is a magic object coupled with this function which implements the logic to reliably
          // retrieve the active instance of Inventor.Application (the one the plugin is currently running within) from the ROT
          // without the risk of returning a different Inventor instance.
          if (CreateItemMoniker("", "SELMEVEX CORE 3D PDF PUBLISHING INVENTOR OBJECT SOURCE", out IMoniker pm) == 0)
          {
            rot.GetObject(pm, out object pobj);
            invApp = pobj as Inventor.Application;
            ReleaseComObject(pm);
          }

          if (invApp == null)
          {
            rot.EnumRunning(out IEnumMoniker monikerEnumerator);
            if (monikerEnumerator != null)
            {
              monikerEnumerator.Reset();
              IntPtr pNumFetched = new IntPtr();
              IMoniker[] monikers = new IMoniker[1];
              while ((monikerEnumerator.Next(1, monikers, pNumFetched) == 0) && invApp == null)
              {
                // This code has been shown to crash Visual Studio debugging if GetObject is invoked on monikers
                // belonging to a different logon session on the same machine.
                CreateBindCtx(0, out IBindCtx ctx);
                if (ctx != null)
                {
                  monikers[0].GetDisplayName(ctx, null, out string displayName);
                  if (displayName.ToLowerInvariant().Contains(".ipt") || displayName.ToLowerInvariant().Contains(".iam"))
                  {
                    try
                    {
                      rot.GetObject(monikers[0], out object objOpenDoc);
                      if (objOpenDoc != null)
                      {
                        Inventor.Document doc = objOpenDoc as Inventor.Document;

                        if (doc != null)
                        {
                          invApp = doc.Parent as Inventor.Application;
                        }
                      }
                    }
                    catch
                    {
                    }
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }

      if (invApp != null)
      {
        result.Success = true;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Face pids are the zero-based face index plus 500; for example, index 0 gives 500 and index 7
    /// gives 507.
    /// </summary>
    private int GetFacePidFromFaceIndex(int faceIndex)
    {
      return 500 + faceIndex;
    }

    /// <summary>
    /// Tessellates each face of a body into one TriStripFace. Positions are scaled and stored one
    /// per vertex together with their normals. A face takes its color from GetFaceColors when
    /// available, then the body appearance, then the default part color. Each face's pid is
    /// registered in refKeyDict, and a duplicate key colors the face red.
    /// </summary>
    private PartMesh GetPartMeshFromBody(SurfaceBody body, InventorAdvancedFileFormatImportPreferences preferences, ref int faceIndex, ComponentKey partKey)
    {
      Color4f defaultColor = null;

      // Use the UI appearance unless an override is present:
      try
      {
        // Reading the appearance may throw for some bodies; the exception is ignored and the
        // default color is used instead.
        defaultColor = this.GetAppearanceColor(body.Appearance);
      }
      catch
      {
      }

      if (defaultColor == null)
      {
        defaultColor = new Color4f(preferences.ImportDefaultPartColor);
      }

      PartMesh partMesh = new PartMesh();

      int numVerts = 0;

      Faces faces = body.Faces;

      Color[] faceColors = null;
      // The first failure of the bulk face color call turns it off for later bodies, which then
      // use the body color.
      if (this.useNewFaceColorApi)
      {
        try
        {
          // This is generally a more efficient way of getting per face colors because the API to get each face color individually is terrible.
          ObjectCollection faceColorCollection = body.GetFaceColors(faces);

          faceColors = faceColorCollection.Cast<Inventor.Color>().ToArray();
          ReleaseComObject(faceColorCollection);
        }
        catch (Exception)
        {
          this.useNewFaceColorApi = false;
        }
      }

      double tolerance = preferences.FacetTolerance;

      double existingTolerance = -1;
      bool useTessellation = preferences.UseExistingMesh;
      if (useTessellation)
      {
        // Because face tessellations are computed on demand, the body tessellation can have a mixture of tolerances.
        // Some faces might be computed to a high tolerance, while most are filled in at lighter tolerance levels.
        // Always use the tightest fit facets if the body tessellation is used.
        existingTolerance = GetSmallestExistingTolerance(body);
      }

      int faceIndex0 = 0;
      foreach (Face face in faces)
      {
        int numVertices;
        int numTriangles;

        double[] vertexCoords = Array.Empty<double>();
        double[] normalCoords = Array.Empty<double>();
        int[] vertexIndices = Array.Empty<int>();

        // Stored facets are read only when a positive stored tolerance was found; otherwise facets
        // are computed at the preference tolerance.
        if (useTessellation && existingTolerance > 0)
        {
          face.GetExistingFacets(existingTolerance, out numVertices, out numTriangles, out vertexCoords, out normalCoords, out vertexIndices);
        }
        else
        {
          face.CalculateFacets(tolerance, out numVertices, out numTriangles, out vertexCoords, out normalCoords, out vertexIndices);
        }

        // For example, if the first face adds 4 vertices, the second face starts at 4 and its
        // Inventor index 1 maps to vertex 4.
        int startVertexIndex = numVerts;
        for (int i = 0; i < numVertices; i++)
        {
          partMesh.Vertex2PositionMap.Add(numVerts);
          partMesh.PositionList.Add(new Coords3f(
          (float)(vertexCoords[(3 * i)] * ScaleFactor),
          (float)(vertexCoords[(3 * i) + 1] * ScaleFactor),
          (float)(vertexCoords[(3 * i) + 2] * ScaleFactor)));

          partMesh.Vertex2NormalMap.Add(numVerts);
          partMesh.NormalList.Add(new Coords3f(
          (float)(normalCoords[3 * i]),
          (float)(normalCoords[(3 * i) + 1]),
          (float)(normalCoords[(3 * i) + 2])));

          numVerts++;
        }

        Color4f faceColor = null;
        if (faceColors != null)
        {
          // faceIndex0 counts faces within this body and indexes faceColors, while faceIndex
          // counts across the whole part for pids.
          faceColor = this.GetFaceColor(faceColors, faceIndex0);
        }

        if (faceColor == null)
        {
          faceColor = defaultColor;
        }

        int facePid = this.GetFacePidFromFaceIndex(faceIndex);
        if (!this.UpdateFacePidDictionary(GetRefKey(face), partKey, body, facePid))
        {
          // A duplicate face key leaves the first pid registered and marks this face red.
          faceColor = new Color4f(1, 0, 0);
        }

        TriStripFace strips = new TriStripFace(faceColor);
        strips.FacePid = facePid;
        strips.HasColorAttribute = true;
        partMesh.AddFace(strips);

        for (int i = 0; i < numTriangles; i++)
        {
          TriStrip stripData = new TriStrip();
          stripData.vertexList.Add(startVertexIndex + vertexIndices[i * 3] - 1);
          stripData.vertexList.Add(startVertexIndex + vertexIndices[i * 3 + 1] - 1);
          stripData.vertexList.Add(startVertexIndex + vertexIndices[i * 3 + 2] - 1);
          strips.StripData.Add(stripData);
        }

        faceIndex++;

        faceIndex0++;
      }

      return partMesh;
    }

    /// <summary>
    /// Returns the smallest positive stored tolerance, or -1 when there is none; for example, [0,
    /// 0.05, 0.01] gives 0.01.
    /// </summary>
    private static double GetSmallestExistingTolerance(SurfaceBody body)
    {
      int numTolerances;
      double[] tolerances = new double[0];
      body.GetExistingFacetTolerances(out numTolerances, out tolerances);
      if (tolerances.Length == 0)
      {
        return -1; // Compute them at are required resolution
      }

      double[] existingValidTolerances = tolerances.Where(t => t > 0).ToArray();
      if (existingValidTolerances.Length == 0)
      {
        return -1; // Compute them at are required resolution
      }

      return existingValidTolerances.Min();
    }


    /// <summary>
    /// Registers the face under partKey.bodyName.faceKey and returns false when that key is already
    /// taken, keeping the first pid. The FaceKeyError key is not registered and counts as success.
    /// </summary>
    private bool UpdateFacePidDictionary(string faceKey, ComponentKey partKey, SurfaceBody body, int facePid)
    {
      if (faceKey != "FaceKeyError")
      {
        string dictKeyName = this.MakeDictKey(faceKey, body, partKey);

        if (refKeyDict.ContainsKey(dictKeyName))
        {
          // This problem can occur when suppression states are not saved properly: Occurrences might struggle if faces are uniquely identified by iTransientKey.
          // iTransientKey can always collide across different parts, because silently meshable faces must be made unique with the partKey. Same is true for the body name key.

          logger.Log(LogLevel.Error, "Duplicate key " + dictKeyName + " on part " + partKey + " on face " + facePid);
          return false; // Inventor occurrences are compressed sometimes, and then treated as a different implementation instance of the same underlying part.
        }

        refKeyDict.Add(dictKeyName, facePid);
      }

      return true;
    }

    /// <summary>
    /// Returns the pid registered for the face, or -1 for FaceKeyError. A key that was never
    /// registered throws KeyNotFoundException.
    /// </summary>
    private int GetFacePidFromDictionary(string faceKey, SurfaceBody body, ComponentKey partKey)
    {
      // The presence of a face key == Inventor face entity
      if (faceKey != "FaceKeyError")
      {
        string dictKeyName = this.MakeDictKey(faceKey, body, partKey);

        return refKeyDict[dictKeyName];
      }

      return -1;
    }

    /// <summary>
    /// For example, part key Bolt.ipt, body Solid1 and transient key 42 give Bolt.ipt.Solid1.42. A
    /// null body or body name gives the text null.
    /// </summary>
    private string MakeDictKey(string faceKey, SurfaceBody body, ComponentKey partKey)
    {
      string bodyName = body != null ? (body.Name ?? "null") : "null";
      string dictKeyName = partKey + "." + bodyName + "." + faceKey;

      return dictKeyName;
    }

    private static string GetRefKey(Face face)
    {
      // The only unique ID from a face is the TransientKey. All API levels will always return the same number until you
      // run the program again.
      return face.TransientKey.ToString();
    }

    /// <summary>
    /// Color at faceIndex, or null when reading it throws, such as for an index past the end of the
    /// array.
    /// </summary>
    private Color4f GetFaceColor(Inventor.Color[] faceColors, int faceIndex)
    {
      Color4f color = null;

      try
      {
        color = this.GetColorFromValue(faceColors[faceIndex]);
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Exception processing face color " + ex.Message);
      }

      return color;
    }

    /// <summary>
    /// Returns the color of the first color value whose name is one of the listed diffuse or base
    /// channels, or null when there is none. An exception is logged and gives the default part
    /// color.
    /// </summary>
    private Color4f GetAppearanceColor(Asset appearance)
    {
      try
      {
        Color4f color = null;

        foreach (AssetValue assetValue in appearance)
        {
          if (assetValue.ValueType != AssetValueTypeEnum.kAssetValueTypeColor)
          {
            continue;
          }

          ColorAssetValue iColor = (ColorAssetValue)assetValue;
          if (iColor.Name != "generic_diffuse" &&
              iColor.Name != "wallpaint_color" &&
              iColor.Name != "metallicpaint_base_color" &&
              iColor.Name != "metal_color" &&
              iColor.Name != "plasticvinyl_color")
          {
            continue;
          }

          color = this.GetColorFromValue(iColor.Value);
          break;
        }

        return color;
      }
      catch (Exception ex)
      {
        logger.Log(LogLevel.Error, "Error while obtaining appearance color:  " + ex.Message);
        return new Color4f(preferences.ImportDefaultPartColor);
      }
    }

    /// <summary>
    /// Packs r, g, b into 0xRRGGBB; for example, r=255, g=128, b=0 gives 0xFF8000.
    /// </summary>
    private Color4f GetColorFromValue(Inventor.Color value)
    {
      byte r;
      byte g;
      byte b;

      value.GetColor(out r, out g, out b);

      return new Color4f(((uint)r << 16) + ((uint)g << 8) + b);
    }

    /// <summary>
    /// Same packing as GetColorFromValue, done with two shifts by 8: ((255 &lt;&lt; 8) + 128)
    /// &lt;&lt; 8 + 0 gives 0xFF8000.
    /// </summary>
    private Color4f GetColorFromInventorColor(Inventor.Color invColor)
    {
      return new Color4f(((((uint)invColor.Red << 8) + invColor.Green) << 8) + invColor.Blue);
    }

    /// <summary>
    /// Instance transform of an occurrence relative to its parent. With occurrence graphics, the
    /// stored placement of a part tessellated from this occurrence is inverted and multiplied in
    /// first.
    /// </summary>
    private Matrix4x4 GetSubOccurrenceMatrix4x4(ComponentOccurrence subOccurrence)
    {
      Matrix4x4 subMatrix = this.GetMatrix4x4(subOccurrence);

      if (useOccurrenceGraphics)
      {
        string key = GetComponentKeyFromOccurrence(subOccurrence).ToString();
        if (partMeshPlacementMatrices.TryGetValue(key, out Matrix4x4 placementMatrix))
        {
          // The point of the GetMatrix4x4 function is to return a matrix that transforms points in a reference model into
          // its parent coordinate space.  We always want the point of a reference model so we 
          // need to first multiply by the inverse of the reference model's transform.
          subMatrix = placementMatrix.Inverse().Multiply(subMatrix);
        }
      }

      // With a parent occurrence, the parent's matrix is inverted and applied, so the result is
      // relative to that parent rather than to the top assembly.
      if (subOccurrence.ParentOccurrence != null)
      {
        Matrix4x4 parentMatrix = this.GetMatrix4x4(subOccurrence.ParentOccurrence);

        // parentMatrix must first be inverted to place the occurrence into its parents coordinate space
        return subMatrix.Multiply(parentMatrix.Inverse());
      }

      return subMatrix;
    }
  }
}
