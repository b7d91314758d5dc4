using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// The settings of a file-format handler.
    /// </summary>
    public interface ICoreApplicationSettings
    {
        void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor);
    }
}
