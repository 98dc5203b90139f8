/*
 * Code-behind for a user control that only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriVan.BitmaskButtonPanel
{
    /// <summary>
    /// Interaction logic for BitMaskButtonControl.xaml
    /// </summary>
    public partial class BitMaskButtonControl : UserControl
    {
        public BitMaskButtonControl()
        {
            this.InitializeComponent();
        }
    }
}
