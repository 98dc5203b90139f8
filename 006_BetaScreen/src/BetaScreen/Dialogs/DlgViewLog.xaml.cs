/*
 * Code-behind for a log viewer window that closes itself when Escape is pressed.
 */
using System.Windows;
using System.Windows.Input;

namespace BetaScreen.Dialogs
{
    /// <summary>
    /// Interaktionslogik für DlgViewLog.xaml
    /// </summary>
    public partial class DlgViewLog : Window
    {
        public DlgViewLog()
        {
            InitializeComponent();

            // PreviewKeyDown tunnels down from the window, so Escape closes it even while a child
            // control has focus.
            PreviewKeyDown += OnPreviewKeyDown;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

    }
}
