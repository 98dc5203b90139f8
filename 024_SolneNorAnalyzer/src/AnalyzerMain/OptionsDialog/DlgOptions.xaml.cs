/*
 * Options window; its OK button sets DialogResult to true, which closes the modal window and makes
 * ShowDialog return true.
 */
using System.Windows;

namespace AnalyzerMain.OptionsDialog
{
    /// <summary>
    /// Interaction logic for DlgOptions.xaml
    /// </summary>
    public partial class DlgOptions : Window
    {
        public DlgOptions()
        {
            InitializeComponent();
        }

        #region window management
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
        #endregion
    }
}
