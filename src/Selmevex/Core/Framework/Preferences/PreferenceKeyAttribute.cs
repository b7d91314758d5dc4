using System;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// The name under which a setting is given as a named option; the deprecated keys are
    /// accepted too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PreferenceKeyAttribute : Attribute
    {
        public PreferenceKeyAttribute(string key, params string[] deprecatedKeys)
        {
            Key = key;
            DeprecatedKeys = deprecatedKeys;
        }

        public string Key { get; }

        public string[] DeprecatedKeys { get; set; }
    }
}
