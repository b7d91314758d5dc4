using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CadTranslation;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Kernel;
using Selmevex.Core.Framework.Licensing;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;
using Selmevex.Core.Component.Cad.Implementation.Formats;

namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// A file-format handler: reads files into a document and writes documents to files.
    /// </summary>
    public abstract class CadFileFormat
    {
        /// <summary>
        /// The import extension that offers a handler for any file.
        /// </summary>
        public const string AnyExtension = ".*";

        private ICoreApplicationSettings importPreferences;
        private ICoreApplicationSettings exportPreferences;
        private ImportOptions importOptions;

        /// <summary>
        /// The named options (KEY=VALUE) of the current read or write.
        /// </summary>
        protected IDictionary<string, string> namedOptions;

        public abstract FormatId Id { get; }

        public abstract int ReadBit { get; }

        public abstract int WriteBit { get; }

        public virtual bool ReadLicensed => CoreLicenseManager.AreBitsEnabled(ReadBit);

        public virtual bool WriteLicensed => CoreLicenseManager.AreBitsEnabled(WriteBit);

        public abstract string GetPopularName();

        public virtual uint GetFormatGroupType() => 0;

        /// <summary>
        /// Patterns such as ".step", ".prt*" (".prt", ".prt.3") or ".*" (any file).
        /// </summary>
        public virtual string[] GetImportSupportedFileExtensions() => new string[0];

        public virtual string[] GetExportSupportedFileExtensions() => new string[0];

        public virtual bool SupportsMultipleFiles() => false;

        public virtual bool CanHandlePartBodies() => false;

        public virtual bool IsReadyForUse() => true;

        public ICoreApplicationSettings ImportPreferences => importPreferences ?? (importPreferences = CreateImportPreferences());

        public ICoreApplicationSettings ExportPreferences => exportPreferences ?? (exportPreferences = CreateExportPreferences());

        /// <summary>
        /// Whether an import extension fits the file (for a multi-file argument, its first file)
        /// and the handler takes it.
        /// </summary>
        public bool CanHandleImportFile(string fileName)
        {
            if (MultiFilenameHelpers.IsMultiFileEncodedString(fileName))
            {
                fileName = MultiFilenameHelpers.DecodeMultipleFilenames(fileName).FirstOrDefault() ?? "";
            }
            return GetImportSupportedFileExtensions().Any(pattern => ExtensionMatches(pattern, fileName)) && OnCanHandleImportFile(fileName);
        }

        public bool CanHandleExportFile(string fileName)
        {
            return GetExportSupportedFileExtensions().Any(pattern => ExtensionMatches(pattern, fileName));
        }

        /// <summary>
        /// Reads the file into the document with the handler's import settings, after the named
        /// options are applied to them.
        /// </summary>
        public IOutputArgs ReadDocument(string fileName, ICadDocument cadDocument, int importActionId,
                                        IDictionary<string, string> options = null, ProgressTracker progressTracker = null)
        {
            namedOptions = options;
            importOptions = null;
            var preferences = ImportPreferences;
            var failed = ApplyOptions(preferences);
            return failed ?? OnReadDocument(fileName, cadDocument, importActionId, preferences, progressTracker ?? new ProgressTracker());
        }

        /// <summary>
        /// Writes the document to the file with the handler's export settings, after the named
        /// options are applied to them.
        /// </summary>
        public IOutputArgs WriteDocument(string fileName, ICadDocument cadDocument, int exportActionId, out string documentId,
                                         IDictionary<string, string> options = null, ProgressTracker progressTracker = null)
        {
            documentId = null;
            namedOptions = options;
            var preferences = ExportPreferences;
            var failed = ApplyOptions(preferences);
            return failed ?? OnWriteDocument(fileName, cadDocument, preferences, exportActionId, progressTracker ?? new ProgressTracker(), out documentId);
        }

        protected virtual bool OnCanHandleImportFile(string fileName) => true;

        protected virtual ICoreApplicationSettings CreateImportPreferences() => null;

        protected virtual ICoreApplicationSettings CreateExportPreferences() => null;

        protected virtual IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId,
                                                     ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            return new CoreOutputArgs { Success = false, ErrorMessage = GetPopularName() + " does not read files." };
        }

        protected virtual IOutputArgs OnWriteDocument(string fileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences,
                                                      int exportActionId, ProgressTracker progressTracker, out string documentId)
        {
            documentId = null;
            return new CoreOutputArgs { Success = false, ErrorMessage = GetPopularName() + " does not write files." };
        }

        /// <summary>
        /// The options of the current read through the translation library, made once per read
        /// from the import settings' tessellation; a handler may change them before it reads.
        /// </summary>
        protected ImportOptions GetImportOptions()
        {
            if (importOptions == null)
            {
                importOptions = new ImportOptions();
                (ImportPreferences as HoopsTessellationPreferences)?.TransferTessellationToImportOptions(importOptions);
            }
            return importOptions;
        }

        /// <summary>
        /// Reads a CAD file through the translation library with the import options, and adds its
        /// model under the product's root assembly (made if there is none): each node becomes an
        /// assembly or part placed by an instance of the same name. Override colours that the
        /// library hands back are shelved on the document by occurrence path. The handler's read
        /// licence is asked first.
        /// </summary>
        protected IOutputArgs ReadHoopsFile(string fileName, EInteropFormats format, ICadDocument cadDocument, int importActionId)
        {
            if (!ReadLicensed)
            {
                return new CoreOutputArgs { Success = false, ErrorMessage = "Required license to read " + GetPopularName() + " files could not be obtained." };
            }
            var options = GetImportOptions();
            var model = ModelReader.Read(fileName, format.ToString(),
                typeof(ImportOptions).GetProperties().ToDictionary(p => p.Name, p => p.GetValue(options)), out string error);
            if (model == null)
            {
                return new CoreOutputArgs { Success = false, ErrorMessage = error };
            }

            var product = cadDocument.GetProduct();
            var root = product.RootAssembly;
            if (root == null)
            {
                root = product.CreateRootAssembly();
                root.ActionId = importActionId;
            }
            var colours = new Dictionary<CadDocBreadCrumbPath, Color4f>();
            foreach (var node in model.Children)
            {
                AddModelNode(product, root, node, importActionId, new[] { product.Workspace.Id }, colours);
            }
            product.RebuildOccurrenceTree();
            if (colours.Count > 0)
            {
                cadDocument.ShelveTemporaryData(colours);
            }
            return new CoreOutputArgs { Success = true };
        }

        private static void AddModelNode(ICadProduct product, ICadAssembly owner, ModelNode node, int importActionId,
                                         int[] ownerPath, Dictionary<CadDocBreadCrumbPath, Color4f> colours)
        {
            ICadDagComponent component = node.Children.Count > 0 ? product.CreateCadAssembly() : product.CreateCadPart();
            component.Name = node.Name;
            component.ActionId = importActionId;
            var instance = product.CreateCadInstance();
            instance.ReferencedEntity = component;
            instance.Name = node.Name;
            instance.ActionId = importActionId;
            instance.SetTransform(node.Transform == null ? new Matrix4x4() : Matrix4x4.FromArray(node.Transform));
            owner.AddInstance(instance);

            var path = ownerPath.Concat(new[] { component.Id }).ToArray();
            if (node.Color != null)
            {
                colours[new CadDocBreadCrumbPath(path)] = new Color4f(node.Color[0], node.Color[1], node.Color[2], node.Color[3]);
            }
            foreach (var child in node.Children)
            {
                AddModelNode(product, (ICadAssembly)component, child, importActionId, path, colours);
            }
        }

        private IOutputArgs ApplyOptions(ICoreApplicationSettings preferences)
        {
            try
            {
                PreferenceOptionMapper.SetPreferencesFromOptions(namedOptions, preferences);
                return null;
            }
            catch (ArgumentException e)
            {
                return new CoreOutputArgs { Success = false, ErrorMessage = e.Message };
            }
        }

        private static bool ExtensionMatches(string pattern, string fileName)
        {
            if (pattern == AnyExtension)
            {
                return true;
            }
            var regex = Regex.Escape(pattern.ToLowerInvariant()).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(Path.GetFileName(fileName).ToLowerInvariant(), regex);
        }
    }
}
