/*
 * Renders pictures of a document's named views and of its default view, and feeds animation frames
 * to a video writer, all through one OffscreenRenderer held in renderer. The string and
 * six-argument constructors both chain to the one that builds the renderer from width, height and
 * background colour. Setting BackgroundColor or calling Resize replaces the renderer with one that
 * keeps the other two settings, so only later images see the change. GenerateImage leaves its
 * bitmap to the caller to dispose, while the animation path disposes each frame's bitmap itself.
 */
using System;
using System.Drawing;
using System.Globalization;
using SceneRendering;
using Selmevex.Core.Component.Cad.Prc;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Renders a document's named views and animations at the preferred size, through the
    /// renderer.
    /// </summary>
    public class ViewImageGenerator : IViewImageGenerator
    {
        private readonly ICadDocument cadDocument;
        private OffscreenRenderer renderer;

        public ViewImageGenerator(bool initializeObjectModel, int preferredImageWidth, int preferredImageHeight, Color sceneBackgroundColor,
                                  Color textureAtlasColor, bool commitToMesh, ICadDocument cadDocument)
        {
            this.cadDocument = cadDocument;
            // Size and background are fixed when a renderer is built, which is why the setters
            // below build a new one instead of changing this one.
            renderer = new OffscreenRenderer(preferredImageWidth, preferredImageHeight, sceneBackgroundColor);
        }

        /// <summary>
        /// Sizes and background as settings text: whole numbers, and an HTML colour (e.g.
        /// "#d3d3d3") or colour name.
        /// </summary>
        public ViewImageGenerator(bool initializeObjectModel, string preferredImageWidth, string preferredImageHeight, string sceneBackgroundColor,
                                  Color capColor, RenderMode renderMode, bool pmiInFront, Framework.Primitives.ReducedPointFont pointFont,
                                  bool removeUndesiredIllustrationLines, ICadDocument cadDocument)
            : this(initializeObjectModel, ParseInt(preferredImageWidth), ParseInt(preferredImageHeight), ParseColor(sceneBackgroundColor), capColor, false, cadDocument)
        {
        }

        /// <summary>
        /// Invariant culture with NumberStyles.Integer accepts surrounding white space and a
        /// leading sign but no group separators: " 640" gives 640, "6,40" throws FormatException
        /// and "99999999999" throws OverflowException.
        /// </summary>
        public static int ParseInt(string text) => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts "#rrggbb" (e.g. "#d3d3d3") or a known colour name such as "LightGray"; text that
        /// is neither throws.
        /// </summary>
        public static Color ParseColor(string text) => ColorTranslator.FromHtml(text);

        public Color BackgroundColor
        {
            get => renderer.BackgroundColor;
            // Keeps the current Width and Height so that only the colour changes.
            set => renderer = new OffscreenRenderer(renderer.Width, renderer.Height, value);
        }

        public void Resize(int width, int height)
        {
            // Keeps the current background colour; images made after this call use the new size.
            renderer = new OffscreenRenderer(width, height, renderer.BackgroundColor);
        }

        public Bitmap GenerateImage()
        {
            // No view name is given, which per the interface gives the whole model from the
            // default camera.
            return renderer.Render(null);
        }

        public ViewImageGenerator(bool initializeObjectModel, int preferredImageWidth, int preferredImageHeight, Color sceneBackgroundColor,
                                  Color textureAtlasColor, ICadDocument cadDocument)
            : this(initializeObjectModel, preferredImageWidth, preferredImageHeight, sceneBackgroundColor, textureAtlasColor, false, cadDocument)
        {
        }

        /// <summary>
        /// Called after each frame of an animation is written.
        /// </summary>
        public Action FrameWritten { get; set; }

        public Bitmap GenerateImage(INamedView view)
        {
            // The view is chosen by its PublishedName.
            return renderer.Render(view.PublishedName);
        }

        /// <summary>
        /// Writes each frame's view for its time: round(time x frame rate) video frames, at least
        /// one.
        /// </summary>
        public void GenerateImagesForAnimationSequence(IEvaluatedAnimationSequence animation, int frameRate, WmvFileWriter fileWriter)
        {
            foreach (var frame in animation)
            {
                using (var image = GenerateImage(frame.OriginalView))
                {
                    // Each frame lasts time x frameRate video frames: 0.5 s at 30 fps gives 15;
                    // 0.01 s gives round(0.3) = 0, raised to 1 so no frame is skipped; Math.Round
                    // rounds halves to even, so 0.25 s at 10 fps gives 2.5 and then 2.
                    long count = Math.Max(1, (long)Math.Round(frame.Time * frameRate));
                    for (long i = 0; i < count; i++)
                    {
                        // The same bitmap is written count times, so the frame is rendered only
                        // once however long it lasts.
                        fileWriter.WriteFrame(image);
                        // Raised once per video frame written, not once per animation frame.
                        FrameWritten?.Invoke();
                    }
                }
            }
        }

        public void Dispose()
        {
            // Only the renderer in use now is disposed.
            renderer.Dispose();
        }
    }
}
