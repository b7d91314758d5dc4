/*
 * WPF views built in code for two dialogs: the attachments list and the template chooser. Every
 * command and list is bound by path to the DataContext, so all behaviour lives in the view models.
 * In both views the buttons are docked at the bottom and the list fills the rest.
 */
using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;

namespace Selmevex.Core.Component.UI.Implementation.CommonControls
{
    /// <summary>
    /// The list of attached files with Browse, Remove and Close; files dropped on it are added.
    /// Its DataContext is an AttachmentsViewModel.
    /// </summary>
    public class AttachmentsControl : UserControl
    {
        public AttachmentsControl()
        {
            // Shows each AttachedFileItem by its FullPath.
            var files = new ListBox { DisplayMemberPath = "FullPath" };
            // AttachedFiles is an ObservableCollection, so additions and removals in the view
            // model appear without rebinding.
            files.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("AttachedFiles"));
            var remove = new Button { Content = "Remove" };
            // Bound to the selected item's own RemoveCommand, with the list box as the source, so
            // each item carries the command that removes it and passes itself as the parameter.
            remove.SetBinding(Button.CommandProperty, new Binding("SelectedItem.RemoveCommand") { Source = files });
            remove.SetBinding(Button.CommandParameterProperty, new Binding("SelectedItem") { Source = files });
            var browse = new Button { Content = "Browse..." };
            browse.SetBinding(Button.CommandProperty, new Binding("BrowseCommand"));
            var close = new Button { Content = "Close" };
            close.SetBinding(Button.CommandProperty, new Binding("CloseCommand"));
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { browse, remove, close } };
            DockPanel.SetDock(buttons, Dock.Bottom);
            // The buttons are added before the list because a DockPanel's last child fills the
            // remaining space; in the other order the list would be docked left and the buttons
            // would fill the rest.
            Content = new DockPanel { Children = { buttons, files } };
            AllowDrop = true;
            Drop += (sender, e) =>
            {
                // Only a file drop (a string array of paths) onto a control whose DataContext is
                // an AttachmentsViewModel is handed on; other drops are ignored.
                if (e.Data.GetData(DataFormats.FileDrop) is string[] paths && DataContext is AttachmentsViewModel model)
                {
                    // When no handler is set, the drop does nothing.
                    model.HandleFileDrop?.Invoke(paths);
                }
            };
        }
    }

    /// <summary>
    /// The list of the server's templates with OK and Cancel. Its DataContext is an
    /// MBEWebTemplateChooserViewModel.
    /// </summary>
    public class MBEWebTemplateChooserWindow : Window
    {
        public MBEWebTemplateChooserWindow()
        {
            Title = "Choose a template";
            Width = 500;
            Height = 400;
            var templates = new ListBox { DisplayMemberPath = "Name" };
            // Pairs holds MBEWebTemplateItem values, which are shown by Name.
            templates.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Pairs"));
            // Two-way, so the row the user picks is written back to the view model's SelectedItem
            // for CommitCommand to use.
            templates.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem") { Mode = BindingMode.TwoWay });
            var ok = new Button { Content = "OK" };
            ok.SetBinding(Button.CommandProperty, new Binding("CommitCommand"));
            var cancel = new Button { Content = "Cancel" };
            cancel.SetBinding(Button.CommandProperty, new Binding("CancelCommand"));
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Children = { ok, cancel } };
            DockPanel.SetDock(buttons, Dock.Bottom);
            // Same docking order as the attachments list, so the template list fills the space
            // above the buttons.
            Content = new DockPanel { Children = { buttons, templates } };
        }
    }

    /// <summary>
    /// The settings grid's editor of the content properties: the grid's own collection editing.
    /// </summary>
    public class DocumentPropertiesEditor : UITypeEditor
    {
    }
}
