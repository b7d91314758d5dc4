using System.ComponentModel;
using System.Configuration;
using System.Reflection;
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

        /// <summary>
        /// Shows or hides a setting in the settings grid, by changing the [Browsable] that the
        /// grid reads for the property. A property without its own [Browsable] keeps the shared
        /// default, which is not changed.
        /// </summary>
        protected void ChangeBrowsableState(string propertyName, bool browsable)
        {
            var attribute = TypeDescriptor.GetProperties(GetType())[propertyName]?.Attributes[typeof(BrowsableAttribute)];
            if (attribute != null && !ReferenceEquals(attribute, BrowsableAttribute.Yes) && !ReferenceEquals(attribute, BrowsableAttribute.No))
            {
                typeof(BrowsableAttribute).GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(attribute, browsable);
            }
        }
    }
}
