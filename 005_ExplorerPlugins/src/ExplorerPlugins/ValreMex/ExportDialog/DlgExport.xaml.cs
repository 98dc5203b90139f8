/*
 * Code-behind for the export dialog window, working against a DlgExportViewModel set as
 * DataContext. It refuses to close while an export runs and accepts only digits in number text
 * boxes. In paired-events mode it also stops the two event list boxes from holding the same event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ExplorerPlugins.ValreMex.ExportDialog
{
    public partial class DlgExport : Window
    {
        public DlgExport()
        {
            InitializeComponent();
        }

        private void BtnCancelClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnClosing(object send, System.ComponentModel.CancelEventArgs e)
        {
            DlgExportViewModel dlgExportVm = DataContext as DlgExportViewModel;
            // Closing is cancelled while IsExportActionEnabled is false, which is the whole time
            // the background export runs; DataContext must be a DlgExportViewModel here.
            e.Cancel = !dlgExportVm.IsExportActionEnabled;
        }

        private void OnSelectionChangedListBox1(object sender, SelectionChangedEventArgs e)
        {
            EnExportMethod exportMethod = (DataContext as DlgExportViewModel).ExportMethod;
            if (exportMethod != EnExportMethod.BetweenPairedEvents)
                return;
            // With only one item, that item cannot serve as both events, so the selection is
            // cleared. If the newly picked item equals ListBox2's selection, the previous pick is
            // restored, so the two lists never select the same event.
            if (ListBox1.Items.Count == 1)
                ListBox1.SelectedItem = null;
            else if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0 && ListBox2.SelectedItems.Count > 0 &&
                     e.AddedItems[0] == ListBox2.SelectedItems[0])
                ListBox1.SelectedItem = e.RemovedItems[0];
        }

        private void OnSelectionChangedListBox2(object sender, SelectionChangedEventArgs e)
        {
            EnExportMethod exportMethod = (DataContext as DlgExportViewModel).ExportMethod;
            if (exportMethod != EnExportMethod.BetweenPairedEvents)
                return;
            // Mirror of the ListBox1 handler with the two lists swapped.
            if (ListBox2.Items.Count == 1)
                ListBox2.SelectedItem = null;
            else if (e.AddedItems.Count > 0 && e.RemovedItems.Count > 0 && ListBox1.SelectedItems.Count > 0 &&
                     e.AddedItems[0] == ListBox1.SelectedItems[0])
                ListBox2.SelectedItem = e.RemovedItems[0];
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true drops the typed text; for example "12" passes and "1a" is
            // rejected.
            e.Handled = !IsTextAllowed(e.Text);
            base.OnPreviewTextInput(e);
        }

        private bool IsTextAllowed(string text)
        {
            // The result is an AND over every character, so empty text stays allowed; char.IsDigit
            // also accepts non-ASCII Unicode decimal digits.
            bool result = true;
            var length = text.Length;

            for (int i = 0; i < length; i++)
            {
                char c = text[i];
                result &= char.IsDigit(c);
            }
            return result;
        }
    }
}
