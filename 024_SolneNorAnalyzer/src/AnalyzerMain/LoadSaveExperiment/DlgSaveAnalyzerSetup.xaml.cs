/*
 * Dialog that opens with the base file name box focused and selected, and reports confirmation to
 * its caller through DialogResult.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyzerMain.LoadSaveExperiment
{
    /// <summary>
    /// Interaction logic for DlgSaveAnalyzerSetup.xaml
    /// </summary>
    public partial class DlgSaveAnalyzerSetup : Window
    {
        public DlgSaveAnalyzerSetup()
        {
            InitializeComponent();
        }

        #region window management
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TextBoxBaseFileName.Focus();
            // Selecting all text lets typing replace any prefilled name at once; empty text gives
            // a zero-length selection.
            TextBoxBaseFileName.Select(0, TextBoxBaseFileName.Text.Length);
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting true closes the window and makes ShowDialog return true; WPF allows this
            // only when the window was opened with ShowDialog.
            DialogResult = true;
        }
        #endregion
    }
}
