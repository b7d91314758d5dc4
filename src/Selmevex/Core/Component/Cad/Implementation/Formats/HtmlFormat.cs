/*
 * Exports a CAD document as a web package in the output file's folder. OnWriteDocument checks the
 * write license, applies named options to the preferences and adds temporary lightweight caps when
 * the document has caps. It then calls WriteHtml and removes the caps in a finally block.
 * WriteHtml copies support files from the template's folder, and InjectJson and CreateJson build
 * the image generators and a CadProductWriter that writes the data. SaveContentThumbnail then
 * saves a thumbnail, and last the template is copied to the output name. Exceptions raised below
 * OnWriteDocument come back as a failed result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Resources;
using Selmevex.Core.Component.Cad.Interfaces.Writer;
using Selmevex.Core.Component.Render.Implementation.Toolkits;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Services;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    /// <summary>
    /// Only the write path is overridden, and only export extensions are declared. Services,
    /// Preferences, ContentItem and ExportSettingsForJson are never assigned in this class; a
    /// caller sets them before a write, and they reach CadProductWriter as given.
    /// </summary>
    [AutoLoadWithEnvironmentVariableOnly("AK_HTML_EXPORT")]
    public class HtmlFormat : CadFileFormat
    {
        public override FormatId Id => FormatIds.HtmlFormat;

        #region OnWriteDocument
        /// <summary>
        /// Writes the web package next to fileName. Caps are added before the write and removed
        /// after it, also when it fails, so the document is left as it was. Failures come back in
        /// the returned args instead of being thrown.
        /// </summary>
        protected override IOutputArgs OnWriteDocument(string fileName, ICadDocument cadDocument, ICoreApplicationSettings exportPreferences, int exportActionId, ProgressTracker progressTracker, out string documentId)
        {
            documentId = null;
            // Created before the try so the catch blocks always have a result to fill, even when
            // WriteHtml throws before re is assigned.
            IOutputArgs re = new CoreOutputArgs();
            if (WriteLicensed)
            {
                try
                {
                    ICoreApplicationSettings preferences = base.ExportPreferences;
                    // Named options are mapped onto base.ExportPreferences before the cap colour
                    // and part-colour flag are read from it, so an option can change them; the
                    // write itself uses the exportPreferences argument.
                    PreferenceOptionMapper.SetPreferencesFromOptions(namedOptions, preferences);
                    ICapTool capToolTemporary = new CapTool(false, false);
                    // Progress has two items when caps are added (the caps, then the write) and
                    // one otherwise, matching the FinishedItem calls.
                    if (capToolTemporary.DocumentContainsCaps(cadDocument))
                    {
                        progressTracker.Init(2);
                        // Temporarily add light weight caps.
                        Color capFillColor = ((HtmlExportPreferences)preferences).CrossSectionCapColor;
                        bool usePartColor = ((HtmlExportPreferences)preferences).UsePartOccurrenceColor;
                        capToolTemporary.AddLightWeightViewCaps(cadDocument, capFillColor, usePartColor, true, progressTracker.CreateSubtracker());
                        progressTracker.FinishedItem();
                    }
                    else
                    {
                        progressTracker.Init(1);
                    }

                    // preserve occurrence attributes before writing Html
                    cadDocument.GetProduct().PreserveOccurrenceAttributesIfNeeded();

                    // The finally block removes temporary caps whether WriteHtml succeeds or
                    // throws, and it runs even when no caps were added; an exception still reaches
                    // the catch blocks after the cleanup.
                    try
                    {
                        // The cast needs HtmlExportPreferences; any other type throws
                        // InvalidCastException, which the general catch reports.
                        re = this.WriteHtml(fileName, cadDocument, (HtmlExportPreferences)exportPreferences, progressTracker.CreateSubtracker(), exportActionId);
                    }
                    finally
                    {
                        capToolTemporary.DeleteTemporaryLightWeightViewCaps(cadDocument);
                    }
                    progressTracker.FinishedItem();
                }
                catch (CoreException ce)
                {
                    // CoreException messages are passed on as they are; other exceptions also
                    // carry their stack trace and one level of inner exception.
                    re.Success = false;
                    re.ErrorMessage = ce.Message;
                    return re;
                }
                catch (Exception ex)
                {
                    re.Success = false;
                    re.ErrorMessage = "Error creating Selmevex Collaborate content:  " + ex.Message + ' ' + ex.StackTrace;
                    if (ex.InnerException != null)
                        re.ErrorMessage += "\n\nInner Exception:  " + ex.InnerException.Message + ' ' + ex.InnerException.StackTrace;
                    return re;
                }
            }
            else
            {
                // Without the license nothing is written and the progress tracker is never
                // initialized.
                re.Success = false;
                re.ErrorMessage = "Required license to write HTML files could not be obtained.";
            }

            return re;
        }
        #endregion

        #region Accessors
        public sealed override int ReadBit => 512;
        public sealed override int WriteBit => 24;

        /// <summary>
        /// When set, these pairs replace the ones CreateJson would otherwise derive from the
        /// preferences through PreferenceOptionMapper.GetKeyValuePairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string, Object>> ExportSettingsForJson { get; set; }

        /// <summary>
        /// Services, Preferences and ContentItem go unchanged to CadProductWriter.Write;
        /// Preferences is separate from the HtmlExportPreferences passed through the write methods.
        /// </summary>
        public IMBEWebServices Services { get; set; }
        public ICoreApplicationSettings Preferences { get; set; }
        public MbeWebContentItem ContentItem { get; set; }
        #endregion

        #region Extension Functions
        public override string[] GetExportSupportedFileExtensions() => new string[] { ".html", ".htm" };

        public override string GetPopularName() => "HTML";

        public override uint GetFormatGroupType() => 80u;

        protected override ICoreApplicationSettings CreateExportPreferences() => new HtmlExportPreferences();
        #endregion

        /// <summary>
        /// Runs in two progress steps: copying support files, then generating data and images. It
        /// returns success whenever it finishes, so every failure reaches OnWriteDocument as an
        /// exception.
        /// </summary>
        private IOutputArgs WriteHtml(string fileName, ICadDocument cadDocument, HtmlExportPreferences preferences,
                                                ProgressTracker progressTracker, int actionId)
        {
            progressTracker.Init(2);

            progressTracker.SetStatus("Loading HTML Template");
            IOutputArgs returnArgs = new CoreOutputArgs() { Success = true, ErrorMessage = "" };
            // A bare name such as "out.html" has an empty directory part, which becomes "." so the
            // package goes to the current directory.
            var documentDirectory = System.IO.Path.GetDirectoryName(fileName);
            var workingDirectory = new DirectoryInfo((documentDirectory == "" ? "." : documentDirectory) ?? string.Empty);

            // copy all files and subdirectories 
            progressTracker.SetStatus("Copying supporting HTML files");
            // Without a template, no support files are copied, and further down no file is written
            // under fileName itself; only the generated data and images land in the folder.
            if (!string.IsNullOrEmpty(preferences.TemplateFile))
            {
                var templateDirectory = System.IO.Path.GetDirectoryName(preferences.TemplateFile);
                DirectoryInfo templateDirectoryInfo = new DirectoryInfo((templateDirectory == "" ? "." : templateDirectory) ?? string.Empty);
                // The template is passed as the file to skip so it is not copied under its own
                // name; it is copied to fileName after the data is generated.
                CopyOtherFilesAndSubdirectories(templateDirectoryInfo, workingDirectory, new FileInfo(preferences.TemplateFile));
            }

            if (!returnArgs.Success)
                return returnArgs;
            progressTracker.FinishedItem();

            progressTracker.SetStatus("Creating Javascript and images");
            // An empty TemplateFile counts as absent, as for the copy above.
            var copyAndEditFile = !string.IsNullOrEmpty(preferences.TemplateFile);

            // The pretty-print flag receives copyAndEditFile, so the JSON is indented only when a
            // template is used.
            InjectJson(cadDocument, copyAndEditFile, workingDirectory, preferences.ImageQuality, preferences, actionId);

            if (copyAndEditFile)
            {
                // CopyFile clears the read-only attribute first, so an existing read-only output
                // file is overwritten.
                CopyFile(new FileInfo(preferences.TemplateFile), fileName);
            }
            progressTracker.FinishedItem();

            returnArgs.Success = true;
            return returnArgs;
        }

        /// <summary>
        /// Reads the image, thumbnail, illustration, PMI and output-version settings and forwards
        /// them to CreateJson, with the working directory as target.
        /// </summary>
        private void InjectJson(ICadDocument cadDocument, bool prettyPrint, DirectoryInfo target, int imageQuality, HtmlExportPreferences preferences, int actionId)
        {
            // get preference values into local variables
            var viewImageWidth = preferences.ViewImageWidth;
            var viewImageHeight = preferences.ViewImageHeight;
            var viewImageBackground = preferences.ViewImageBackground;
            var imageThumbnailWidth = preferences.ImageThumbnailWidth;
            var imageThumbnailHeight = preferences.ImageThumbnailHeight;
            var imageThumbnailBackground = preferences.ImageThumbnailBackground;
            var illustrationWidth = preferences.IllustrationWidth;
            var illustrationHeight = preferences.IllustrationHeight;
            var pmiInFront = preferences.PmiInFront;

            var outputVersion = preferences.OutputVersion;
            // crete Json file
            CreateJson(cadDocument, viewImageWidth, viewImageHeight, viewImageBackground, imageThumbnailWidth, imageThumbnailHeight,
                            imageThumbnailBackground, illustrationWidth, illustrationHeight, pmiInFront, target, prettyPrint, imageQuality, preferences, outputVersion, actionId);
        }

        /// <summary>
        /// Validates the three groups of optional image settings and creates a generator for each
        /// view-image or illustration group that is set. It then configures and runs a
        /// CadProductWriter and saves the content thumbnail while the generators are still
        /// undisposed.
        /// </summary>
        private void CreateJson(ICadDocument cadDocument, string imageWidth, string imageHeight, string imageBackground, string imageThumbnailWidth,
                                                    string imageThumbnailHeight, string imageThumbnailBackground, string illustrationWidth,
                                                    string illustrationHeight, bool pmiInFront, DirectoryInfo target, bool prettyPrint, int imageQuality,
                                                    HtmlExportPreferences preferences, PublishedDataOutputVersion outputVersion, int actionId)
        {
            // Each group is all-or-none: width "800" and height "600" with a null background
            // throws ArgumentException, while all three null turns the group off.
            if ((imageWidth != null || imageHeight != null || imageBackground != null) && (imageWidth == null || imageHeight == null || imageBackground == null))
            {
                throw new ArgumentException("Missing image parameter. If any image parameter is supplied, the others must also be supplied.");
            }
            if ((imageThumbnailWidth != null || imageThumbnailHeight != null || imageThumbnailBackground != null) &&
                (imageThumbnailWidth == null || imageThumbnailHeight == null || imageThumbnailBackground == null))
            {
                throw new ArgumentException("Missing image thumbnail parameter. If any image thumbnail parameter is supplied, the others must also be supplied.");
            }
            if ((illustrationWidth != null || illustrationHeight != null) &&
                (illustrationWidth == null || illustrationHeight == null))
            {
                throw new ArgumentException("Missing illustration parameter. If any illustration parameter is supplied, the others must also be supplied.");
            }

            // A using statement accepts a null resource and skips its Dispose, so a group that is
            // off leaves its generator null.
            using (ViewImageGenerator generator = (imageWidth == null)
                                                        ? null
                                                        : new ViewImageGenerator(true, imageWidth, imageHeight, imageBackground,
                                                                                 preferences.CrossSectionCapColor, RenderMode.Default, false,
                                                                                 preferences.PointFont, removeUndesiredIllustrationLines: preferences.RemoveUndesiredIllustrationLines, cadDocument))
            using (ViewImageGenerator illustrationGenerator = (illustrationWidth == null)
                                                        ? null
                                                        : new ViewImageGenerator(true, illustrationWidth, illustrationHeight, "#ffffff", Color.Black,
                                                                                 RenderMode.Illustration, pmiInFront, preferences.PointFont,
                                                                                 removeUndesiredIllustrationLines: preferences.RemoveUndesiredIllustrationLines, cadDocument))
            {
                var originalPreferencesKeyValuePairsForJson =
                    ExportSettingsForJson ?? PreferenceOptionMapper.GetKeyValuePairs(preferences);

                var htmlWriter = new CadProductWriter(cadDocument, generator, imageQuality,
                    originalPreferencesKeyValuePairsForJson, target.FullName)
                { GltfMinimumPacketDownloadSizeInKilobytes = preferences.MinimumPacketDownloadSizeInKilobytes };

                // The view-image size and background double as the page thumbnail settings.
                if (imageWidth != null)
                {
                    htmlWriter.PageThumbnailWidth = ViewImageGenerator.ParseInt(imageWidth);
                    htmlWriter.PageThumbnailHeight = ViewImageGenerator.ParseInt(imageHeight);
                    htmlWriter.PageThumbnailBackground = ViewImageGenerator.ParseColor(imageBackground);
                }
                if (preferences.Attachments != null)
                {
                    htmlWriter.Attachments = new FileAttachments(preferences.Attachments.Files, true);
                }
                if (illustrationGenerator != null)
                {
                    htmlWriter.IllustrationGenerator = illustrationGenerator;
                }
                // Thumbnail values are parsed with int.Parse and ColorTranslator.FromHtml, so a
                // width of "200px" throws FormatException, while "#ffffff" or a named colour such
                // as "White" is accepted.
                if (imageThumbnailWidth != null)
                {
                    htmlWriter.SetImageThumbnailBackground(ColorTranslator.FromHtml(imageThumbnailBackground));
                    htmlWriter.SetImageThumbnailResolution(int.Parse(imageThumbnailWidth), int.Parse(imageThumbnailHeight));
                    htmlWriter.HasImageThumbnail = true;
                }
                else
                {
                    htmlWriter.HasImageThumbnail = false;
                }
                // Write must run before the thumbnail, because SaveContentThumbnail resizes the
                // shared generator and changes its background.
                htmlWriter.Write(Preferences, Services, ContentItem, new JsonFormatter(prettyPrint), outputVersion, actionId, preferences);
                SaveContentThumbnail(cadDocument, target, generator, preferences.CrossSectionCapColor, preferences.RemoveUndesiredIllustrationLines, preferences.ThumbnailWidth, preferences.ThumbnailHeight);
            }
        }

        /// <summary>
        /// Copies a template folder into target recursively. A subfolder is skipped when its name
        /// is exactly "viewimages" or contains "nocopy" in any case. A file is skipped when it is
        /// fileToSkip, contains "nocopy", or is .htm or .html with "template" in its name. The
        /// extension test is case-sensitive, so "page_template.html" is skipped but
        /// "Page_Template.HTML" is copied.
        /// </summary>
        private void CopyOtherFilesAndSubdirectories(DirectoryInfo source, DirectoryInfo target, FileInfo fileToSkip)
        {
            // Copy others directories that might exist
            foreach (DirectoryInfo dir in source.GetDirectories())
            {
                if (dir.Name != "viewimages" && !dir.Name.ToLowerInvariant().Contains("nocopy"))
                    CopyOtherFilesAndSubdirectories(dir, target.CreateSubdirectory(dir.Name), fileToSkip);
            }
            // Copy all other files that are not htm or html
            foreach (FileInfo file in source.GetFiles())
            {
                // fileToSkip is compared by full path at every depth, so only the template file
                // itself matches.
                if (file.FullName != fileToSkip.FullName && !file.Name.ToLowerInvariant().Contains("nocopy"))
                {
                    if (!((file.Extension == ".htm"
                        || file.Extension == ".html")
                        && file.Name.ToLowerInvariant().Contains("template")))
                    {
                        string targetFilename = System.IO.Path.Combine(target.FullName, file.Name);
                        CopyFile(file, targetFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Clears read-only on an existing target because CopyTo with overwrite fails on a
        /// read-only destination, and clears it again afterwards because the copy can carry the
        /// source's read-only attribute.
        /// </summary>
        private void CopyFile(FileInfo file, string targetFilename)
        {
            if (File.Exists(targetFilename))
                new FileInfo(targetFilename).IsReadOnly = false;

            file.CopyTo(targetFilename, true);
            new FileInfo(targetFilename).IsReadOnly = false;
        }

        /// <summary>
        /// Saves content_thumbnail.png or content_thumbnail.jpg into target. 3D documents are
        /// rendered from a view, documents with only non-3D data use their first page image, and
        /// any other document gets no thumbnail.
        /// </summary>
        private void SaveContentThumbnail(ICadDocument cadDocument, DirectoryInfo target, IViewImageGenerator viewImageGenerator, Color crossSectionCapColor, bool removeUndesiredIllustrationLines, int desiredWidth, int desiredHeight)
        {
            // Sizes below 1 are raised to 1, so a 0 by -5 request renders at 1 by 1.
            desiredWidth = desiredWidth < 1 ? 1 : desiredWidth;
            desiredHeight = desiredHeight < 1 ? 1 : desiredHeight;

            try
            {
                var backgroundColor = Color.White;
                if (cadDocument.Has3DData)
                {
                    // Generate image from cad model
                    var disposeGenerator = false;
                    // With view images off there is no shared generator, so a temporary one is
                    // made and disposed in the finally block. A shared generator is resized and
                    // set to white instead, and the using block in CreateJson disposes it.
                    if (viewImageGenerator == null)
                    {
                        disposeGenerator = true;
                        viewImageGenerator = new ViewImageGenerator(true, desiredWidth, desiredHeight, backgroundColor, crossSectionCapColor, removeUndesiredIllustrationLines, cadDocument);
                    }
                    else
                    {
                        viewImageGenerator.Resize(desiredWidth, desiredHeight);
                        viewImageGenerator.BackgroundColor = backgroundColor;
                    }
                    try
                    {
                        // Uses the default view, else the first view; with no views, the generator
                        // renders without a view argument.
                        var view = cadDocument.GetProduct().GetDefaultView() ?? cadDocument.GetProduct().Views.FirstOrDefault();

                        using (var bitmap = view == null ? viewImageGenerator.GenerateImage() : viewImageGenerator.GenerateImage(view))
                        {
                            var format = ImageHelpers.GetOptimalImageFormat(bitmap);
                            // Any format other than PNG gets the .jpg extension.
                            var fileExtension = format.Equals(ImageFormat.Png) ? ".png" : ".jpg";
                            // Save thumbnail
                            var filePath = System.IO.Path.Combine(target.FullName, "content_thumbnail" + fileExtension);
                            bitmap.Save(filePath, format);
                        }
                    }
                    finally
                    {
                        if (disposeGenerator)
                            viewImageGenerator.Dispose();
                    }
                }
                else if (cadDocument.HasNon3DData)
                {
                    // Use the first document page image as a thumbnail
                    var firstPage = cadDocument.DocumentPages.FirstOrDefault();
                    // A document without pages writes no thumbnail and raises no error.
                    if (firstPage != null)
                    {
                        using (var bitmap = ImageHelpers.Resize(firstPage.LazyLoadPageImage(), desiredWidth, desiredHeight, backgroundColor))
                        {
                            var format = ImageHelpers.GetOptimalImageFormat(bitmap);
                            var fileExtension = format.Equals(ImageFormat.Png) ? ".png": ".jpg";
                            var filePath = System.IO.Path.Combine(target.FullName, "content_thumbnail" + fileExtension);
                            bitmap.Save(filePath, format);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure becomes a plain Exception holding only the prefixed message text, so
                // OnWriteDocument reports the stack trace of this throw.
                throw new Exception("Unable to create content thumbnail. " + ex.Message);
            }
        }

        public override bool CanHandlePartBodies()
        {
            return true;
        }
    }
}
