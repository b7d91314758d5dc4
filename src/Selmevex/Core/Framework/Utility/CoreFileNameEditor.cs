using System.Windows.Forms.Design;

namespace Selmevex.Core.Framework.Utility
{
    /// <summary>
    /// The settings grid's editor for a file name setting: a file dialog.
    /// </summary>
    public class CoreFileNameEditor : FileNameEditor
    {
    }
}
