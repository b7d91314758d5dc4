using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    [NoAutoLoad]
    public abstract class ImageExportFormat : CadFileFormat
    {
        #region Accessors
        public sealed override int ReadBit => 512;
        public sealed override int WriteBit => 512;
        #endregion

        protected override IOutputArgs OnWriteDocument(string specifiedFileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId,
                                                       ProgressTracker progressTracker, out string documentId)
        {
            documentId = null;
            // The result starts as success, and only a failed view or an exception sets it to
            // false.
            IOutputArgs outputArgs = new CoreOutputArgs { Success = true };

            if (!WriteLicensed)
            {
                outputArgs.Success = false;
                outputArgs.ErrorMessage = "Required license to write images could not be obtained.";
                return outputArgs;
            }
            var namedViews = cadDocument.GetProduct().Views;

            // Without named views no files are written and the export fails at once.
            if (namedViews.Count == 0)
            {
                outputArgs.Success = false;
                outputArgs.ErrorMessage = "No images will be exported since no named views exists in the document.";
                return outputArgs;
            }

            ImageExportPreferences preferences = (ImageExportPreferences)exportPreferences;
            // GetDirectoryName returns null for a root path; the first save then throws
            // InvalidOperationException, which the catch below reports.
            var dir = Path.GetDirectoryName(specifiedFileName);    
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(specifiedFileName);
            var fileExtension = Path.GetExtension(specifiedFileName);
            // One dictionary serves every view of this export, so SanitizeViewName sees the names
            // already produced.
            var nameToUniqueNameMap = new Dictionary<string, bool>();

            // One progress item per view; a view without an image skips FinishedItem, so progress
            // then never reaches its total.
            progressTracker.Init(namedViews.Count);

            try
            {
                progressTracker.SetStatus("Preparing view image export...");
                using (var viewImageGenerator = new ViewImageGenerator(true, preferences.Width, preferences.Height, 
                                                preferences.SceneBackgroundColor, Color.LightSkyBlue, false, cadDocument))
                {
                    foreach (var view in namedViews)
                    {
                        progressTracker.SetStatus($"Exporting view image for view {view.PublishedName}");
                        using (var viewImage = viewImageGenerator.GenerateImage(view))
                        {
                            // The error is recorded and the loop moves on, so for views A, B and C
                            // with B failing, A and C are still written and the message names B.
                            // When several views fail, only the last one is named.
                            if (viewImage == null)
                            {
                                outputArgs.Success = false;
                                outputArgs.ErrorMessage = $"Unable to obtain image for view {view.PublishedName}";
                                continue;
                            }

                            // The actual image save will be abstracted by the derived format class
                            var actualFileName = Path.Combine(dir ?? throw new InvalidOperationException("Unable to determine export directory."),
                                string.Format(CultureInfo.InvariantCulture, "{0}-{1}{2}", fileNameWithoutExtension, CoreFileUtility.SanitizeViewName(nameToUniqueNameMap, view.PublishedName), fileExtension));
                            DoImageSave(viewImage, actualFileName, preferences);

                            progressTracker.FinishedItem();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                outputArgs.Success = false;
                outputArgs.ErrorMessage =
                    String.Format(CultureInfo.CurrentCulture, "Exception during Image generation : {0}", ex);
            }

            return outputArgs;
        }

        protected virtual void DoImageSave(Bitmap image, string fileName, ImageExportPreferences preferences)
        {
            image.Save(fileName, GetImageFormat());
        }

        protected abstract ImageFormat GetImageFormat();

        public override uint GetFormatGroupType()
        {
            return 16u;
        }

        /// <summary>
        /// First throws InvalidOperationException when no installed encoder has the given MIME
        /// type.
        /// </summary>
        protected ImageCodecInfo GetCodecInfoForMimeType( String mimeType )
        {
            return ImageCodecInfo.GetImageEncoders().Where( ( codec ) => codec.MimeType == mimeType ).First();
        }       
    }
}
