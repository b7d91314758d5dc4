using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// Maps named options (KEY=VALUE) onto the settings that carry a [PreferenceKey].
    /// </summary>
    public static class PreferenceOptionMapper
    {
        /// <summary>
        /// The preference key of each keyed setting, by property name.
        /// </summary>
        public static Dictionary<string, PreferenceKeyAttribute> GetKeys(object settings)
        {
            return KeyedProperties(settings).ToDictionary(p => p.Property.Name, p => p.Key);
        }

        /// <summary>
        /// Each keyed setting's key and current value.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, object>> GetKeyValuePairs(object settings)
        {
            return KeyedProperties(settings).Select(p => new KeyValuePair<string, object>(p.Key.Key, p.Property.GetValue(settings))).ToList();
        }

        /// <summary>
        /// Sets each setting whose key, or one of its deprecated keys, is among the options; keys
        /// compare without case. Options that name no setting are left for other handlers.
        /// </summary>
        public static void SetPreferencesFromOptions(IDictionary<string, string> namedOptions, ICoreApplicationSettings preferences)
        {
            if (namedOptions == null || preferences == null)
            {
                return;
            }

            foreach (var keyed in KeyedProperties(preferences))
            {
                var names = new[] { keyed.Key.Key }.Concat(keyed.Key.DeprecatedKeys ?? new string[0]);
                var option = namedOptions.FirstOrDefault(o => names.Any(n => string.Equals(n, o.Key, StringComparison.OrdinalIgnoreCase)));
                if (option.Key == null)
                {
                    continue;
                }

                var converterAttribute = keyed.Property.GetCustomAttribute<TypeConverterAttribute>();
                TypeConverter converter = converterAttribute != null
                    ? (TypeConverter)Activator.CreateInstance(Type.GetType(converterAttribute.ConverterTypeName), keyed.Property.PropertyType)
                    : TypeDescriptor.GetConverter(keyed.Property.PropertyType);
                object value;
                try
                {
                    value = converter.ConvertFromString(null, CultureInfo.InvariantCulture, option.Value);
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is NotSupportedException)
                {
                    throw new ArgumentException($"Invalid value '{option.Value}' for option '{option.Key}'.", e);
                }
                keyed.Property.SetValue(preferences, value);
            }
        }

        private static IEnumerable<(PropertyInfo Property, PreferenceKeyAttribute Key)> KeyedProperties(object settings)
        {
            return settings.GetType().GetProperties()
                .Select(p => (Property: p, Key: p.GetCustomAttribute<PreferenceKeyAttribute>()))
                .Where(p => p.Key != null);
        }
    }
}
