// Stand-in for the renderer behind ViewImageGenerator. The renderer is not rebuilt here: this
// stand-in hands back pictures of the asked size filled with the scene's background colour.
using System;
using System.Drawing;

namespace SceneRendering
{
    public sealed class OffscreenRenderer : IDisposable
    {
        public OffscreenRenderer(int width, int height, Color backgroundColor)
        {
            Width = width;
            Height = height;
            BackgroundColor = backgroundColor;
        }

        public int Width { get; }

        public int Height { get; }

        public Color BackgroundColor { get; }

        /// <summary>
        /// Renders the scene as the named view shows it (null: the default camera).
        /// </summary>
        public Bitmap Render(string viewName)
        {
            var bitmap = new Bitmap(Width, Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(BackgroundColor);
            }
            return bitmap;
        }

        public void Dispose()
        {
        }
    }
}
