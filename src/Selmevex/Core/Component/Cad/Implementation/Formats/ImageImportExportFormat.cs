/*
 * Loads raster image files into the CAD document as one-page documents, and writes each named view
 * of the CAD document out as an image file. Reading decodes a multi-file name when the format
 * allows it and passes each file to ReadImageDataFromFile, which creates the CAD document if
 * needed, shrinks oversized images, applies the rotation preference, and stores the result as PNG
 * bytes in a new document. Writing renders every named view with one ViewImageGenerator and saves
 * each bitmap through DoImageSave, using the encoding a subclass returns from GetImageFormat.
 * Import settings are read as ImageImportPreferences and export settings are cast to
 * ImageExportPreferences.
 */
using Selmevex.Core.Component.Cad.Implementation.Documents;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Abstract: each concrete format supplies the ImageFormat used when saving, and may override
    /// DoImageSave.
    /// </summary>
    [Selmevex.Core.Framework.Factory.NoAutoLoadAttribute]
    public abstract class ImageImportExportFormat : CadFileFormat
    {
        /// <summary>
        /// Used by the base DoImageSave to choose the encoding for every exported file.
        /// </summary>
        protected abstract ImageFormat GetImageFormat();

        /// <summary>
        /// Reads image data from the specified file.
        /// </summary>
        protected override IOutputArgs OnReadDocument(string inFileName,
                                                        ICadDocument cadDocument,
                                                        int importActionId,
                                                        ICoreApplicationSettings importPreferences,
                                                        ProgressTracker progressTracker)
        {
            IOutputArgs args = new CoreOutputArgs()
            {
                Success = true
            };

            // The split into several files happens only when the format supports it and the name
            // is encoded; otherwise the whole string is treated as one path.
            if (SupportsMultipleFiles() && MultiFilenameHelpers.IsMultiFileEncodedString(inFileName))
            {
                List<string> fileNamesToImport = MultiFilenameHelpers.DecodeMultipleFilenames(inFileName);
                // The loop stops at the first failing file and returns that result, so documents
                // already added for earlier files stay in the CAD document.
                for (int i = 0; i < fileNamesToImport.Count; ++i)
                {
                    string fileName = fileNamesToImport[i];
                    // The index i becomes importIndex for this file's page and document, and
                    // cadDocument is passed by ref so a document created for the first file is
                    // reused for the rest.
                    args = ReadImageDataFromFile(fileName, ref cadDocument, importActionId, importPreferences, i);
                    if (!args.Success)
                    {
                        return args;
                    }
                }
            }
            else
            {
                args = ReadImageDataFromFile(inFileName, ref cadDocument, importActionId, importPreferences, 0);
            }
            return args;
        }


        /// <summary>
        /// Reads image data from the specified file.
        /// </summary>
        /// <param name="importIndex">index of the image we are importing, useful when we import multiple images</param>
        private IOutputArgs ReadImageDataFromFile(string inFileName,
                                                        ref ICadDocument cadDocument,
                                                        int importActionId,
                                                        ICoreApplicationSettings importPreferences,
                                                        int importIndex)
        {
            CoreOutputArgs args = new CoreOutputArgs();
            args.Success = true;

            // When the caller gives no CAD document, one is made by the factory, and the ref
            // parameter hands it back to the caller.
            if (cadDocument == null)
            {
                cadDocument = (ICadDocument)CoreToolkitFactory.Instance.GetDocument(EFactoryTypes.CadDocument);
            }

            ImageImportPreferences imageImportPreferences = importPreferences as ImageImportPreferences;

            Image image = ImageHelpers.ReadImageFromFile(inFileName);
            // A resize happens when either side exceeds MaxSize; for example, with MaxSize 1000 a
            // 2000x500 image goes to Resize with 1000, and the original is disposed after it is
            // replaced.
            if (image.Width > imageImportPreferences.MaxSize ||
                image.Height > imageImportPreferences.MaxSize)
            {
                Image resizedImage = ImageHelpers.Resize(image, imageImportPreferences.MaxSize);
                image.Dispose();
                image = resizedImage;
            }

            // Rotate the imported image if required
            RotateFlipType rotateFlipType = GetRotateFlipType(imageImportPreferences);
            // Rotation runs after the size check, so MaxSize is compared against the unrotated
            // width and height.
            image.RotateFlip(rotateFlipType);

            // The image is stored as PNG bytes whatever its source format was.
            byte[] bytes = ImageHelpers.GetPngBytes(image);

            var regionList = new List<ITextRegion>();
            // Each imported image becomes page 1 of its own page, with an empty text-region list.
            ICadDocDocumentPage page = new CadDocDocumentPage(cadDocument, importActionId, importIndex, 1, bytes, regionList);

            // The image can be disposed here because the page holds only the PNG bytes.
            image.Dispose();

            List<ICadDocDocumentPage> pageList = new List<ICadDocDocumentPage>();
            pageList.Add(page);

            // The new document is named after the file name without its extension.
            CadDocDocument doc = new CadDocDocument(
                cadDocument,
                importActionId,
                importIndex,
                pageList,
                Path.GetFileNameWithoutExtension(inFileName));

            cadDocument.AddDocument(doc);

            return args;
        }
        protected override IOutputArgs OnWriteDocument(string specifiedFileName,
                                                       ICadDocument cadDocument,
                                                       ICoreApplicationSettings exportPreferences,
                                                       int exportActionId,
                                                       ProgressTracker progressTracker,
                                                       out string documentId)
        {
            documentId = null;

            IOutputArgs args = new CoreOutputArgs
            {
                Success = true
            };

            // Licence failure - cannot write images
            if (!WriteLicensed)
            {
                args.Success = false;
                args.ErrorMessage = "Required license to write images could not be obtained.";
                return args;
            }

            IList<INamedView> views = cadDocument.GetProduct().Views;
            // An export with no named views fails at once and writes nothing.
            if (views.Count == 0)
            {
                args.Success = false;
                args.ErrorMessage = "No images will be exported since no named views exists in the document.";
                return args;
            }
            
            ImageExportPreferences exportPreferences2 = (ImageExportPreferences)exportPreferences;

            // Export a bitmap image for each view
            string directory = Path.GetDirectoryName(specifiedFileName);
            // Output names are built as name-view plus extension; for example, "out.png" and a
            // view whose sanitized name is Front give "out-Front.png" in the same directory.
            string filename = Path.GetFileNameWithoutExtension(specifiedFileName);
            string extension = Path.GetExtension(specifiedFileName);

            // Keep track of the names that we have used for our final images
            Dictionary<string, bool> usedNames = new Dictionary<string, bool>();
            // The tracker expects one item per view, but FinishedItem is called only for views
            // that were saved.
            progressTracker.Init(views.Count);
            try
            {
                progressTracker.SetStatus("Preparing view image export...");
                //from exportPreferences
                using (var generator=new ViewImageGenerator(true, exportPreferences2.Width, exportPreferences2.Height, exportPreferences2.SceneBackgroundColor,Color.LightSkyBlue, cadDocument))
               {
                    // The same usedNames dictionary is passed to SanitizeViewName for every view
                    // in this export.
                    foreach (INamedView view in views)
                    {
                        progressTracker.SetStatus(string.Format("Exporting view image for view {0}", view.PublishedName));

                        using ( Bitmap image = generator.GenerateImage(view) )
                        {
                            // A view that yields no image marks the export as failed but does not
                            // stop the loop, and the error message keeps only the last such view.
                            if (null == image)
                            {
                                args.Success = false;
                                args.ErrorMessage = string.Format("Unable to obtain image for view {0}", view.PublishedName);
                                continue;
                            }

                            string newfilename = Path.Combine(directory, string.Format(CultureInfo.InvariantCulture, "{0}-{1}{2}", filename,
                                                                                                                        CoreFileUtility.SanitizeViewName(usedNames, view.PublishedName),
                                                                                                                        extension));
                            DoImageSave(image, newfilename, exportPreferences2);
                            progressTracker.FinishedItem();
                        }
                    }
                }   
            }
            catch (Exception e)
            {
                // Any exception ends the remaining views; files saved before it stay on disk.
                args.Success = false;
                args.ErrorMessage = string.Format(CultureInfo.CurrentCulture, "Exception during Image generation : {0}", e);
            }
            return args;
        }

        /// <summary>
        /// Save the generated image
        /// </summary>
        protected virtual void DoImageSave(Bitmap image, string fileName, ImageExportPreferences preferences)
        {
            // The base save ignores the preferences, and a subclass can override it to use them.
            image.Save(fileName, GetImageFormat());
        }

        public override uint GetFormatGroupType()
        {
            return (uint)FormatGroupTypes.Image;
        }

        protected ImageCodecInfo GetCodecInfoForMimeType(string mimeType)
        {
            // First throws InvalidOperationException when no installed encoder has the given MIME
            // type.
            return ImageCodecInfo.GetImageEncoders().Where(codec => codec.MimeType == mimeType).First();
        }

        private RotateFlipType GetRotateFlipType(ImageImportPreferences imageImportPreferences)
        {
            // The helper maps the RotateAngle preference to the RotateFlipType applied on import.
            return RotationAngleSettingHelpers.GetRotateFlipType(imageImportPreferences.RotateAngle);
        }
    }
}
