/*
 * Code-behind for a button panel control with two dependency properties that XAML can set:
 * WrapColumns (default 1) and LabelOrientation (default Vertical). SetDataContext copies both
 * values into a view model and then makes that view model the DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriVan.BitmaskButtonPanel
{
    /// <summary>
    /// Interaction logic for BitMaskButtonPanelControl.xaml
    /// </summary>
    /// <remarks>
    /// Wraps multiple buttons in columns.
    /// </remarks>
    public partial class BitMaskButtonPanelControl : UserControl
    {
        public static readonly DependencyProperty WrapColumnsProperty = DependencyProperty.Register("WrapColumns", typeof(int), typeof(BitMaskButtonPanelControl), new PropertyMetadata(1));
        public int WrapColumns
        {
            get { return (int)GetValue(WrapColumnsProperty); }
            set { SetValue(WrapColumnsProperty, value); }
        }

        public static readonly DependencyProperty LabelOrientationProperty = DependencyProperty.Register("LabelOrientation", typeof(Orientation), typeof(BitMaskButtonPanelControl), new PropertyMetadata(Orientation.Vertical));
        public Orientation LabelOrientation {
            get { return (Orientation)GetValue(LabelOrientationProperty); }
            set { SetValue(LabelOrientationProperty, value); }
        }

        public BitMaskButtonPanelControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Reads the properties at call time, so call this after XAML has set them. Later changes
        /// are not pushed to the view model.
        /// </summary>
        public void SetDataContext(BitMaskButtonPanelViewModel bitMaskButtonPanelViewModel)
        {
            bitMaskButtonPanelViewModel.SetLabelOrientation(this.LabelOrientation);
            bitMaskButtonPanelViewModel.WrapColumns = this.WrapColumns;
            // Assigned last so bindings first see a view model that already has both settings.
            this.DataContext = bitMaskButtonPanelViewModel;
        }
    }
}
