/*
 * A property-grid editor that edits a list of attached file paths in a modal WPF window. EditValue
 * treats a null value as an empty FileAttachments and passes it to ChooseAttachments.
 * ChooseAttachments builds an observable item list, wires browse, close and file-drop actions into
 * a view model, and shows the window. Every item, from any source, goes through AddAttachment,
 * which marks the item as in error when its expanded path names no existing file and repeats that
 * check on each property change. Only the close command yields a new collection; any other way of
 * closing returns the original value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Forms = System.Windows.Forms;
using System.Windows;
using System.Windows.Interop;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class AttachmentsEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal tells the property grid to open this editor as a dialog through EditValue
            // rather than as a drop-down.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var original = (FileAttachments)value ?? new Selmevex.Core.Framework.Formats.FileAttachments();
            return ChooseAttachments(original);
        }

        public Selmevex.Core.Framework.Formats.FileAttachments ChooseAttachments(FileAttachments originalValue)
        {
            var attachments = new ObservableCollection<AttachedFileItem>();
            // One remove command is shared by every item and bound to this same collection, so
            // removing an item takes it out of the list that is later returned.
            var removeCommand = new RemoveCommand<AttachedFileItem>(attachments);

            foreach (var file in originalValue.Files)
            {
                AddAttachment(attachments, file, removeCommand);
            }

            // Create a WPF Window to host our UI control.
            var window = new Window
            {
                Title = "Attachments",
                Width = 600,
                Height = 300,
                MinWidth = 300,
                MinHeight = 300,
                ResizeMode = ResizeMode.CanResizeWithGrip,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var helper = new WindowInteropHelper(window);
            // Owning the window by the process main window is what lets CenterOwner place the
            // dialog over it.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

            var fileDialog = new Forms.OpenFileDialog
            {
                Multiselect = true,
                Title = "Please choose the file(s) to attach...",
                Filter = "All files (*.*)|*.*"
            };
            var viewModel = new AttachmentsViewModel
            {
                AttachedFiles = attachments,
                BrowseCommand = new DumbCommand(() =>
                {
                    if (fileDialog.ShowDialog() == Forms.DialogResult.OK)
                    {
                        foreach (string filePath in fileDialog.FileNames)
                        {
                            try
                            {
                                // Browsing adds only files that exist now. Any exception from
                                // building FileInfo for a path is swallowed, so one bad path does
                                // not stop the remaining selections. Dropped files skip this check
                                // and are only flagged as errors.
                                if (new FileInfo(filePath).Exists)
                                {
                                    AddAttachment(attachments, filePath, removeCommand);
                                }
                            }
                            catch
                            {
                                // Do nothing
                            }
                        }
                    }
                }),
                CloseCommand = new DumbCommand(() =>
                {
                    // Setting DialogResult to true is the only path that makes ShowDialog return
                    // true and so commits the edits.
                    window.DialogResult = true;
                    window.Close();
                }),
                HandleFileDrop = CreateFileDropHandler(attachments, removeCommand)
            };
            window.Content = new AttachmentsControl { DataContext = viewModel };

            // Every item is validated as it is added and again whenever it changes; this checks
            // the loaded items once more before the dialog shows.
            ValidateAttachments(attachments);

            var result = window.ShowDialog();

            // A null or false result, for example from the title-bar close button, discards every
            // change.
            if(!result.HasValue || !result.Value)
            {
                return originalValue;
            }

            // The result holds the FullPath of each remaining item in list order, including any
            // item still flagged as an error.
            return new Selmevex.Core.Framework.Formats.FileAttachments(attachments.Select(a => a.FullPath), false);
        }

        private Action<string[]> CreateFileDropHandler(ObservableCollection<AttachedFileItem> attachments, RemoveCommand<AttachedFileItem> removeCommand)
        {
            return (filePaths) =>
            {
                foreach (var file in filePaths)
                {
                    AddAttachment(attachments, file, removeCommand);
                }

            };
        }

        private void AddAttachment(ObservableCollection<AttachedFileItem> attachments, string file1, RemoveCommand<AttachedFileItem> removeCommand)
        {
            var item = new AttachedFileItem { FullPath = file1, RemoveCommand = removeCommand };
            // Each item gets its own preprocessor, built from the variables current at the moment
            // the item is added.
            var preprocessor = new ScriptPreprocessor(CoreToolkitFactory.Instance.PreprocessorVariables);
            item.PropertyChanged += (sender, args) =>
            {
                ValidateAttachment(item, preprocessor);
            };
            ValidateAttachment(item, preprocessor);
            attachments.Add(item);
        }

        private void ValidateAttachments(IEnumerable<AttachedFileItem> attachments)
        {
            var preprocessor = new ScriptPreprocessor(CoreToolkitFactory.Instance.PreprocessorVariables);
            foreach (var attachment in attachments)
            {
                ValidateAttachment(attachment, preprocessor);
            }
        }

        private static void ValidateAttachment(AttachedFileItem item, ScriptPreprocessor preprocessor)
        {
            // The path is expanded by the preprocessor before it is checked. File.Exists returns
            // false rather than throwing for empty or malformed paths, so such items are just
            // flagged.
            item.HasError = !File.Exists(preprocessor.Process(item.FullPath));
        }
    }
}
