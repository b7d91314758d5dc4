// Stand-in for the renderer behind ViewImageGenerator. The renderer is not rebuilt here: this
// stand-in hands back pictures of the asked size filled with the scene's background colour.
using System;
using System.Drawing;

namespace SceneRendering
{
    public sealed class OffscreenRenderer : IDisposable
    {
        private readonly Color backgroundColor;

        public OffscreenRenderer(int width, int height, Color backgroundColor)
        {
            Width = width;
            Height = height;
            this.backgroundColor = backgroundColor;
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Renders the scene as the named view shows it.
        /// </summary>
        public Bitmap Render(string viewName)
        {
            var bitmap = new Bitmap(Width, Height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(backgroundColor);
            }
            return bitmap;
        }

        public void Dispose()
        {
        }
    }
}
