using System.Windows;

namespace BetaScreen.Dialogs
{
    /// <summary>
    /// Interaktionslogik für DlgSetMarker.xaml
    /// </summary>
    public partial class DlgSetMarker : Window
    {
        public DlgSetMarker()
        {
            InitializeComponent();
            // make text box focused on dialog show
            TextBoxMarkerTitle.Focus();
        }

        private void CmdConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Set DialogResult before Close so the closing handler sees a value and does not also
            // cancel the marker.
            DialogResult = true;
            Close();
        }

        private void CmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// make sure no unwilling confirm is triggered when the dialog is closed by the title bar cross
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DlgSetMarker_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // DialogResult is only set by the confirm and cancel buttons, so no value here means
            // the window was closed another way, such as the title bar cross, and the marker must
            // be cancelled.
            if (!DialogResult.HasValue)
            {
                DlgSetMarkerViewModel viewModel = DataContext as DlgSetMarkerViewModel;
                viewModel?.CmdCancel.Execute(null);
            }
        }
    }
}
