/*
 * Holds a list of attachment paths and converts it to and from '|'-separated text through its
 * TypeConverter, so a settings grid or a named option can carry it as one string. Reading text
 * splits the string and never expands variables. Writing text joins the current Files list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Formats
{
    /// <summary>
    /// The files attached to published content. As text (a setting or named option) the paths
    /// are separated by '|'.
    /// </summary>
    [TypeConverter(typeof(FileAttachmentsConverter))]
    public class FileAttachments
    {
        public FileAttachments()
        {
            Files = new List<string>();
        }

        /// <summary>
        /// With expandVariables, %NAME% in the paths is replaced by the factory's preprocessor
        /// variables.
        /// </summary>
        public FileAttachments(IEnumerable<string> files, bool expandVariables)
        {
            var preprocessor = new ScriptPreprocessor(CoreToolkitFactory.Instance.PreprocessorVariables);
            // The preprocessor is built from the factory's variables even when expandVariables is
            // false; only the per-path Process call is skipped.
            Files = files.Select(f => expandVariables ? preprocessor.Process(f) : f).ToList();
        }

        public List<string> Files { get; }

        /// <summary>
        /// Joins with no escaping, e.g. ["a.pdf", "b.png"] gives "a.pdf|b.png" and an empty list
        /// gives "".
        /// </summary>
        public override string ToString() => string.Join("|", Files);
    }

    public class FileAttachmentsConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Empty segments are dropped, so "a||b|" yields ["a", "b"] and "" yields an empty
            // list; any other source type goes to the base converter.
            return value is string text
                ? new FileAttachments(text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), false)
                : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            return destinationType == typeof(string) && value is FileAttachments attachments
                ? attachments.ToString()
                : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
