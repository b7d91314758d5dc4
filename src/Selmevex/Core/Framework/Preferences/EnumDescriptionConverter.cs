/*
 * Converts enum values to text through each member's [Description] and back. Text that matches no
 * description, and values without a description, fall through to EnumConverter, which works with
 * member names.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Selmevex.Core.Framework.Preferences
{
    /// <summary>
    /// Shows enum members by their [Description]; reads a description or a member name.
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter
    {
        public EnumDescriptionConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // An undefined value, such as a number outside the members, goes straight to the base
            // converter.
            if (destinationType == typeof(string) && value != null && Enum.IsDefined(EnumType, value))
            {
                var field = EnumType.GetField(Enum.GetName(EnumType, value));
                var description = field.GetCustomAttribute<DescriptionAttribute>();
                if (description != null)
                {
                    return description.Description;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // The description match is exact and case-sensitive: "Extra High" gives
                // HoopsLOD.ExtraHigh here, while "ExtraHigh" matches no description and is left to
                // the base converter.
                var field = EnumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => f.GetCustomAttribute<DescriptionAttribute>()?.Description == text);
                if (field != null)
                {
                    return field.GetValue(null);
                }
            }
            // The base EnumConverter reads the text as a member name.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
