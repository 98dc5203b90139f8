/*
 * Code-behind for a modal text-input window; only the OK button carries logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;


namespace CyriVan.InputDialog
{
    /// <summary>
    ///     Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : Window
    {
        #region Constructor

        public InputDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Button Click

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes the window and makes ShowDialog return true. This is only valid on a window
            // shown with ShowDialog.
            DialogResult = true;
        }

        #endregion
    }
}
