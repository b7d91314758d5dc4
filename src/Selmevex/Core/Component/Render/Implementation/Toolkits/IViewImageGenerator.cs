using System;
using System.Drawing;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Makes pictures of a document's named views.
    /// </summary>
    public interface IViewImageGenerator : IDisposable
    {
        Color BackgroundColor { get; set; }

        Bitmap GenerateImage(INamedView view);

        /// <summary>
        /// A picture of the whole model from the default camera.
        /// </summary>
        Bitmap GenerateImage();

        void Resize(int width, int height);
    }
}
