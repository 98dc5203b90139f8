using System.Windows;

namespace AldaDex.SelectFilesDialog
{
    /// <summary>
    /// Lets the user pick an ABET file and/ or a video file; the choice is bound to <see cref="DlgSelectTormeraFileViewModel"/>
    /// </summary>
    public partial class DlgSelectTormeraFile : Window
    {
        public DlgSelectTormeraFile()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
