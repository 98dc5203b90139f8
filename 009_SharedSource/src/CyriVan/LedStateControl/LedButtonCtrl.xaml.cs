/*
 * Code-behind for the LED button control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace CyriVan.LedStateControl
{
    public partial class LedButtonCtrl : UserControl
    {
        public LedButtonCtrl()
        {
            InitializeComponent();
        }
    }
}
