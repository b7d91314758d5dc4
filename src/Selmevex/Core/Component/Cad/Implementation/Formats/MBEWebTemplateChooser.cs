/*
 * Lets the user pick a web export template id from a modal dialog, for use as a property-grid
 * editor or called directly. EditValue passes the edited object, cast to the export preferences,
 * and the current id (empty if none) to ChooseTemplate. ChooseTemplate fetches the template list
 * from the server and shows an owned WPF window bound to a fresh view model. It returns the
 * committed id, or the incoming id when the user cancels or the fetch fails. The window and view
 * model fields are set only while the dialog is open.
 */
using Selmevex.Core.Component.UI.Implementation.CommonControls;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using System.Collections.ObjectModel;
using System.Windows.Interop;
using System.Diagnostics;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class MBEWebTemplateChooser : UITypeEditor
    {
        MBEWebTemplateChooserWindow window;
        MBEWebTemplateChooserViewModel viewModel;
        /// <summary>
        /// Starts as the incoming id and is overwritten only by the commit command, so cancelling
        /// or closing the window returns the input unchanged.
        /// </summary>
        string selectedTemplateId;

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return ChooseTemplate((MBEWebExportPreferences)(context?.Instance), value as string ?? "");
        }

        public string ChooseTemplate(IMBEWebExportPreferences preferences, string templateId)
        {
            selectedTemplateId = templateId;

            var webFormat = new MBEWebFormat.MBEWebServices();
            // The list call reports failure through this output object rather than by throwing, so
            // it is checked right after the call.
            var outputArgs = CoreCommandOutputArgs.SucceededArgs;

            var items = new ObservableCollection<MBEWebTemplateItem>(webFormat.GetListOfTemplates(preferences, outputArgs));
            if ( !outputArgs.Success )
            {
                // On failure the user sees the server's error text and the original id is kept.
                System.Windows.Forms.MessageBox.Show(outputArgs.ErrorMessage, "Unable to retrieve the list of templates from your Selmevex Collaborate server");
                return selectedTemplateId;
            }
            window = new MBEWebTemplateChooserWindow();

            var helper = new WindowInteropHelper(window);
            // Owning the dialog to the process's main window keeps it above that window while it
            // is open.
            helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

            viewModel = new MBEWebTemplateChooserViewModel
            {
                Pairs = items,
                CancelCommand = new DumbCommand(() => window.Close()),
                CommitCommand = new DumbCommand(() =>
                {
                    // Committing with nothing selected yields an empty id, not the previous one.
                    selectedTemplateId = viewModel.SelectedItem?.TemplateId ?? "";
                    window.Close();
                }),
                SelectedItem = items.FirstOrDefault(i => i.TemplateId == selectedTemplateId)
            };
            window.DataContext = viewModel;
            // Blocks until one of the commands or the window's own close button closes the dialog.
            window.ShowDialog();

            // Cleared so the editor holds no window or view model between edits.
            window = null;
            viewModel = null;

            return selectedTemplateId;
        }
    }
}
