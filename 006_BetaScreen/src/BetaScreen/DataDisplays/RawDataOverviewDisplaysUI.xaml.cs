/*
 * Code-behind for a WPF user control that only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Interaction logic for RawDataOverviewDisplaysUI.xaml
    /// </summary>
    public partial class RawDataOverviewDisplaysUI : UserControl
    {
        public RawDataOverviewDisplaysUI()
        {
            InitializeComponent();
        }
    }
}
