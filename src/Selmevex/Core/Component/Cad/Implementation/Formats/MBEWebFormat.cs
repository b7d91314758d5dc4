using System;
using System.IO;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Publishes a document to a Collaborate server: gets or creates the content item, has
    /// HtmlFormat write the web package into a working folder (creating the components on the
    /// server as it goes) from the server's template (TemplateId) or else the local TemplateFile,
    /// then uploads each component's files and the working folder's own files.
    /// </summary>
    public partial class MBEWebFormat : CadFileFormat
    {
        public override FormatId Id => FormatIds.MBEWebFormat;

        public sealed override int ReadBit => 512;

        public sealed override int WriteBit => 24;

        public override string GetPopularName() => "Selmevex Collaborate";

        public override string[] GetExportSupportedFileExtensions() => new[] { ".html", ".htm" };

        public override uint GetFormatGroupType() => 80u;

        public override bool CanHandlePartBodies() => true;

        protected override ICoreApplicationSettings CreateExportPreferences() => new MBEWebExportPreferences();

        protected override IOutputArgs OnWriteDocument(string fileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId,
                                                       ProgressTracker progressTracker, out string documentId)
        {
            documentId = null;
            var preferences = (MBEWebExportPreferences)exportPreferences;
            var services = new MBEWebServices();
            IOutputArgs result = new CoreOutputArgs { Success = true };
            var contentItem = services.GetOrCreateContentItem(preferences, Path.GetFileNameWithoutExtension(fileName), result);
            if (!result.Success)
            {
                return result;
            }

            string workingDirectory = Path.Combine(Path.GetTempPath(), "collaborate-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workingDirectory);
            try
            {
                var html = CreateHtmlFormat();
                html.Services = services;
                html.ContentItem = contentItem;
                html.Preferences = preferences;
                ((HtmlExportPreferences)html.ExportPreferences).TemplateFile = string.IsNullOrEmpty(preferences.TemplateId) ? preferences.TemplateFile : null;
                result = html.WriteDocument(Path.Combine(workingDirectory, Path.GetFileName(fileName)), cadDocument, exportActionId, out _, namedOptions, progressTracker);
                if (result.Success)
                {
                    services.UploadComponents(preferences, contentItem, workingDirectory, result);
                }
            }
            finally
            {
                Directory.Delete(workingDirectory, true);
            }
            documentId = result.Success ? contentItem.Id : null;
            return result;
        }

        /// <summary>
        /// The writer of the web package.
        /// </summary>
        protected virtual HtmlFormat CreateHtmlFormat() => new HtmlFormat();
    }
}
