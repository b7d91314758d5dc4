using System;
using System.Drawing;
using SceneRendering;
using Selmevex.Core.Component.Cad.Prc;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Renders a document's named views and animations at the preferred size, through the
    /// renderer.
    /// </summary>
    public class ViewImageGenerator : IViewImageGenerator, IDisposable
    {
        private readonly ICadDocument cadDocument;
        private readonly OffscreenRenderer renderer;

        public ViewImageGenerator(bool initializeObjectModel, int preferredImageWidth, int preferredImageHeight, Color sceneBackgroundColor,
                                  Color textureAtlasColor, bool commitToMesh, ICadDocument cadDocument)
        {
            this.cadDocument = cadDocument;
            renderer = new OffscreenRenderer(preferredImageWidth, preferredImageHeight, sceneBackgroundColor);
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
                    long count = Math.Max(1, (long)Math.Round(frame.Time * frameRate));
                    for (long i = 0; i < count; i++)
                    {
                        fileWriter.WriteFrame(image);
                        FrameWritten?.Invoke();
                    }
                }
            }
        }

        public void Dispose()
        {
            renderer.Dispose();
        }
    }
}
