/*
 * Imports raster image files as pages of a CAD document. OnReadDocument takes either one path or a
 * multi-file encoded string, which it decodes into a list of paths. For each path,
 * ReadImageDataFromFile reads the image, rotates it and stores its encoded bytes in a new page.
 * Preferences built by CreateImportPreferences decide whether the pages form one grouped document
 * or one document per image.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class ImageImportFormat : CadFileFormat
    {
        public override FormatId Id => FormatIds.ImageImportFileFormat;

        public override string[] GetImportSupportedFileExtensions() =>
            new string[] { ".jpeg", ".jpg", ".bmp", ".png", ".gif", ".tiff", ".tif" };

        public override string GetPopularName() => "Image";

        /// <summary>
        /// Sealed with the same value as WriteBit, so derived formats cannot change either bit.
        /// </summary>
        public sealed override int ReadBit => 512;

        public sealed override int WriteBit => 512;

        public override uint GetFormatGroupType() => (uint)FormatGroupTypes.Frame;

        protected override ICoreApplicationSettings CreateImportPreferences()
        {
            return new ImageImportPreferences();
        }

        protected override IOutputArgs OnReadDocument(string fileName, ICadDocument cadDocument, int importActionId,
            ICoreApplicationSettings importPreferences, ProgressTracker progressTracker)
        {
            IOutputArgs outputArgs = new CoreOutputArgs() { Success = true };
            // The cast works only with preferences of the type CreateImportPreferences builds; any
            // other type throws InvalidCastException.
            var importOptions = (ImageImportPreferences)importPreferences;
            var importedPages = new List<ICadDocDocumentPage>();
            string documentName;
            if (MultiFilenameHelpers.IsMultiFileEncodedString(fileName))
            {
                var multiFiles = MultiFilenameHelpers.DecodeMultipleFilenames(fileName);
                // The grouped document is named after the first file, for example "a" for "a.png".
                // The fallback, such as "Document 7" for action 7, applies only to an empty list.
                documentName = multiFiles.Count > 0 ? GetEntityName(multiFiles[0]) : $"Document {importActionId}";
                for (int i = 0; i < multiFiles.Count; i++)
                {
                    var multiFile = multiFiles[i];
                    // Passing the loop index as importIndex numbers each page or document by its
                    // position in the decoded list.
                    outputArgs = this.ReadImageDataFromFile(multiFile, cadDocument, importActionId, importOptions, i, out var importedPage);
                    if (!outputArgs.Success)
                    {
                        // Reading stops at the first failure, but documents already added for
                        // earlier files in ungrouped mode stay in cadDocument.
                        return outputArgs;
                    }
                    if (importOptions.GroupImages)
                    {
                        importedPages.Add(importedPage);
                    }
                    else
                    {
                        cadDocument.AddDocument(new CadDocDocument(cadDocument, importActionId, i, new List<ICadDocDocumentPage>() { importedPage }, GetEntityName(multiFile)));
                    }
                }
            }
            else
            {
                documentName = GetEntityName(fileName);
                outputArgs = this.ReadImageDataFromFile(fileName, cadDocument, importActionId, importOptions, 0, out var importedPage);
                // A single file is always added to the list, whatever GroupImages says, so it
                // always yields exactly one document.
                importedPages.Add(importedPage);
            }
            // In ungrouped multi-file mode the list stays empty, so no combined document is added.
            // When grouping, three files give one document with pageUnitCount 3.
            if (importedPages.Count > 0)
            {
                cadDocument.AddDocument(new CadDocDocument(cadDocument, importActionId, 0, importedPages, documentName, pageUnitCount: importedPages.Count));
            }
            return outputArgs;
        }

        private static string GetEntityName(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        private IOutputArgs ReadImageDataFromFile(string filename, ICadDocument cadDocument, int importActionId,
                                                              ImageImportPreferences prefs, int importIndex, out CadDocDocumentPage page)
        {
            var outputArgs = new CoreOutputArgs();
            outputArgs.Success = true;

            var ext = Path.GetExtension(filename)?.ToLowerInvariant();
            // The extension is lowercased, so ".JPG" also selects JPEG. Every other extension,
            // including .png and .gif, uses ImageHelpers.DefaultFormat for both decoding and the
            // stored bytes.
            ImageFormat format = (ext is ".jpeg" or ".jpg")
                ? ImageFormat.Jpeg
                : ImageHelpers.DefaultFormat;
            bool success;
            var image = ImageHelpers.ReadImageFromFile(filename, format, out success);
            // The rotation is applied before encoding, so the stored bytes are already turned. The
            // page also keeps the chosen angle.
            image.RotateFlip(RotationAngleSettingHelpers.GetRotateFlipType(prefs.RotateAngle));
            // A failed read is carried by the success flag given to the page. The returned
            // outputArgs keep Success true.
            page = new CadDocDocumentPage(cadDocument, importActionId, importIndex, 1, ImageHelpers.GetBytes(image, format),
                                            filename, prefs.RotateAngle, success);
            // The image is disposed only after its bytes have been copied into the page.
            image.Dispose();

            return outputArgs;
        }
    }
}
