using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Component.Cad.Implementation.Formats;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Factory
{
    /// <summary>
    /// Creates documents and finds the file-format handlers: every non-abstract CadFileFormat
    /// without [NoAutoLoad]; those with [AutoLoadWithEnvironmentVariableOnly] only while their
    /// variable is set.
    /// </summary>
    public class CoreToolkitFactory
    {
        public static CoreToolkitFactory Instance { get; } = new CoreToolkitFactory();

        /// <summary>
        /// The variables that %NAME% in file paths stands for.
        /// </summary>
        public Dictionary<string, string> PreprocessorVariables { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Whether a loaded handler publishes 3D data (part bodies).
        /// </summary>
        public bool Is3DDataAvailableForPublishing => GetFileFormats().Any(f => f.CanHandlePartBodies());

        public object GetDocument(EFactoryTypes type)
        {
            switch (type)
            {
                case EFactoryTypes.CadDocument:
                    return new CadDocument();
                default:
                    throw new ArgumentOutOfRangeException(nameof(type));
            }
        }

        /// <summary>
        /// A new instance of every handler that loads now.
        /// </summary>
        public IList<CadFileFormat> GetFileFormats()
        {
            return HandlerTypes.Value
                .Where(IsAutoLoaded)
                .Select(t => (CadFileFormat)Activator.CreateInstance(t))
                .ToList();
        }

        /// <summary>
        /// The library's handler types, found once.
        /// </summary>
        private static readonly Lazy<List<Type>> HandlerTypes = new Lazy<List<Type>>(
            () => LoadableTypes().Where(IsHandlerType).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList());

        /// <summary>
        /// The ready handlers that take the file, best first: the wildcard ".*" handler comes last,
        /// and a handler of the older version after the newer one. A handler that cannot look
        /// into the file (it is missing, say) does not take it.
        /// </summary>
        public IList<CadFileFormat> GetImportFormats(string fileName)
        {
            return GetFileFormats()
                .Where(f => f.IsReadyForUse() && TakesFile(f, fileName))
                .OrderBy(f => f.GetImportSupportedFileExtensions().Contains(CadFileFormat.AnyExtension) ? 1 : 0)
                .ThenBy(IsOlderVersion)
                .ToList();
        }

        private static bool TakesFile(CadFileFormat format, string fileName)
        {
            try
            {
                return format.CanHandleImportFile(fileName);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        public CadFileFormat GetImportFormat(string fileName) => GetImportFormats(fileName).FirstOrDefault();

        /// <summary>
        /// The ready handler that writes the file's extension, the newer version's first; or null.
        /// </summary>
        public CadFileFormat GetExportFormat(string fileName)
        {
            return GetFileFormats().OrderBy(IsOlderVersion).FirstOrDefault(f => f.IsReadyForUse() && f.CanHandleExportFile(fileName));
        }

        /// <summary>
        /// The image handlers of the older version stay registered behind the newer ones.
        /// </summary>
        private static bool IsOlderVersion(CadFileFormat format) => format is ImageImportExportFormat;

        public CadFileFormat GetFormatByPopularName(string popularName)
        {
            return GetFileFormats().FirstOrDefault(f => string.Equals(f.GetPopularName(), popularName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The library's types that load here; the WPF dialogs' types (and the types that hold
        /// them) do not load under Mono.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes()
        {
            try
            {
                return typeof(CadFileFormat).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        private static bool IsHandlerType(Type type)
        {
            try
            {
                return typeof(CadFileFormat).IsAssignableFrom(type) && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        private static bool IsAutoLoaded(Type type)
        {
            if (type.GetCustomAttribute<NoAutoLoadAttribute>() != null)
            {
                return false;
            }
            var variable = type.GetCustomAttribute<AutoLoadWithEnvironmentVariableOnlyAttribute>();
            return variable == null || Environment.GetEnvironmentVariable(variable.VariableName) != null;
        }
    }
}
