using System.Configuration;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// Settings read through this["Name"], with the defaults of their [DefaultSettingValue].
    /// </summary>
    public abstract class CoreApplicationSettings : ApplicationSettingsBase, ICoreApplicationSettings
    {
        /// <summary>
        /// Settings that a recipe can carry override this to hand them to the visitor.
        /// </summary>
        public virtual void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor)
        {
        }
    }
}
