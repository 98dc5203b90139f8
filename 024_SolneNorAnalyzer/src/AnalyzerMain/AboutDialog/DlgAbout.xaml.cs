/*
 * Shows a window that closes itself when its OK button is clicked, with its layout loaded from the
 * paired XAML by InitializeComponent.
 */
using System.Windows;

namespace AnalyzerMain.AboutDialog
{
    /// <summary>
    /// Interaction logic for DlgAbout.xaml
    /// </summary>
    public partial class DlgAbout : Window
    {
        public DlgAbout()
        {
            InitializeComponent();
        }

        #region window management
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

    }
}
