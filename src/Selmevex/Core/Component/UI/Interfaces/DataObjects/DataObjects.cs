/*
 * View-model and value types for the attachments list, the template chooser and name-value
 * settings. NotifyingObject raises PropertyChanged only when a value really changes.
 * NameValuePairs moves between its list form and "name=value;name=value" text through
 * NameValuePairsConverter, and AcceptVisitor exposes each pair to a recipe visitor as its own
 * setting, with a callback that writes a new value back in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public abstract class NotifyingObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells of a change only: a handler that sets the same value again is not called back.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the type's default equality, so two equal strings or two nulls count as no
            // change.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            // CallerMemberName fills in the calling property, e.g. "FullPath".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A file in the attachments list; HasError marks a path that names no file.
    /// </summary>
    public class AttachedFileItem : NotifyingObject
    {
        private string fullPath;
        private bool hasError;

        public string FullPath { get => fullPath; set => Set(ref fullPath, value); }

        public bool HasError { get => hasError; set => Set(ref hasError, value); }

        public ICommand RemoveCommand { get; set; }
    }

    /// <summary>
    /// Its properties raise no change events, so bindings see the collection's own changes but not
    /// a new collection or command assigned later.
    /// </summary>
    public class AttachmentsViewModel
    {
        public ObservableCollection<AttachedFileItem> AttachedFiles { get; set; }

        public ICommand BrowseCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public Action<string[]> HandleFileDrop { get; set; }
    }

    /// <summary>
    /// A publishing template on the Collaborate server.
    /// </summary>
    public class MBEWebTemplateItem
    {
        public string TemplateId { get; set; }

        public string Name { get; set; }
    }

    /// <summary>
    /// Named text values, e.g. the properties of published content. As text (a setting or named
    /// option) they are written name=value;name=value.
    /// </summary>
    [TypeConverter(typeof(NameValuePairsConverter))]
    public class NameValuePairs : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Hands each value to the visitor under the key "key.name".
        /// </summary>
        public void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor, PreferenceKeyAttribute key)
        {
            for (int i = 0; i < Count; i++)
            {
                // The index is copied because the lambda runs later; capturing i itself would give
                // every callback the value Count once the loop ends.
                int index = i;
                // With key "Props" and the pair ("Author", "x") the setting is visited as
                // "Props.Author"; the callback replaces the whole pair, keeping its key, because a
                // KeyValuePair can't be changed in place.
                visitor.VisitSimplePreference(owningActionInfo, formatId, new PreferenceKeyAttribute(key.Key + "." + this[i].Key), this[i].Value,
                    value => this[index] = new KeyValuePair<string, string>(this[index].Key, value));
            }
        }

        /// <summary>
        /// [("a","1"), ("b","")] gives "a=1;b="; an empty list gives "".
        /// </summary>
        public override string ToString() => string.Join(";", this.Select(p => p.Key + "=" + p.Value));
    }

    public class NameValuePairsConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) => destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
            {
                // Anything other than a string goes to the base converter, which throws
                // NotSupportedException for types it can't convert.
                return base.ConvertFrom(context, culture, value);
            }
            var pairs = new NameValuePairs();
            // Empty entries from ";;" or a trailing ';' are skipped.
            foreach (var pair in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first '=' splits: "x=a=b" gives key "x" and value "a=b"; "flag" with no
                // '=' gives key "flag" and value "". Keys and values aren't trimmed.
                int split = pair.IndexOf('=');
                pairs.Add(split < 0 ? new KeyValuePair<string, string>(pair, "") : new KeyValuePair<string, string>(pair.Substring(0, split), pair.Substring(split + 1)));
            }
            return pairs;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only a NameValuePairs going to string uses the name=value form; everything else goes
            // to the base converter.
            return destinationType == typeof(string) && value is NameValuePairs pairs ? pairs.ToString() : base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
