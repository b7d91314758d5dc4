/*
 * Bindable state for the template chooser dialog: the list of templates, the current selection,
 * and commit and cancel commands that the chooser supplies. Setting either property raises
 * PropertyChanged so bound controls refresh.
 */
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class MBEWebTemplateChooserViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter raises the event
        /// for itself.
        /// </summary>
        void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        ObservableCollection<MBEWebTemplateItem> pairs;
        public ObservableCollection<MBEWebTemplateItem> Pairs { get => pairs; set { pairs = value; OnPropertyChanged(); } }

        MBEWebTemplateItem selectedItem;
        /// <summary>
        /// The chooser sets this to the item whose id matches the current one, or null if none
        /// matches.
        /// </summary>
        public MBEWebTemplateItem SelectedItem { get => selectedItem; set { selectedItem = value; OnPropertyChanged(); } }

        public ICommand CommitCommand { get; set; }
        public ICommand CancelCommand { get; set; }
    }
}
