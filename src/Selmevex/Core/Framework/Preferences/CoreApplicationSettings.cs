using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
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
        /// Protects a secret for this user on this machine (Data Protection), as base64 text;
        /// empty stays empty.
        /// </summary>
        protected static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
            {
                return "";
            }
            var protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), Entropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(protectedBytes);
        }

        /// <summary>
        /// The secret that Encrypt protected; a value that this user cannot unprotect gives empty.
        /// </summary>
        protected static string Decrypt(string protectedText)
        {
            try
            {
                return string.IsNullOrEmpty(protectedText)
                    ? ""
                    : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(protectedText), Entropy, DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException)
            {
                return "";
            }
        }

        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes(typeof(CoreApplicationSettings).FullName);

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
