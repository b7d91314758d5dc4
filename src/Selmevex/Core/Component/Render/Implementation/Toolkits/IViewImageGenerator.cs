using System.Drawing;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.Render.Implementation.Toolkits
{
    /// <summary>
    /// Makes pictures of a document's named views.
    /// </summary>
    public interface IViewImageGenerator
    {
        Bitmap GenerateImage(INamedView view);
    }
}
