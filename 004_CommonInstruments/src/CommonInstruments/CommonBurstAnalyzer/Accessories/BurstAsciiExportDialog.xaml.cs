/*
 * Code-behind of the burst ASCII export dialog window. Clicking OK sets DialogResult to true,
 * which closes the modal window and makes ShowDialog return true.
 */
using System.Windows;

namespace CommonInstruments.CommonBurstAnalyzer.Accessories
{
    /// <summary>
    /// Interaction logic for BurstAsciiExportDialog.xaml
    /// </summary>
    public partial class BurstAsciiExportDialog : Window
    {
        public BurstAsciiExportDialog()
        {
            InitializeComponent();
        }

        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
