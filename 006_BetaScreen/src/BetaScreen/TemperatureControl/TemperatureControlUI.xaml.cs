/*
 * Code-behind for a WPF user control; its constructor only loads the layout declared in the
 * matching XAML.
 */
using System.Windows.Controls;

namespace BetaScreen.TemperatureControl
{
    /// <summary>
    /// Interaction logic for TemperatureControlUI.xaml
    /// </summary>
    public partial class TemperatureControlUI : UserControl
    {
        public TemperatureControlUI()
        {
            InitializeComponent();
        }
    }
}
