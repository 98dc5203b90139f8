/*
 * A user control that exposes an integer state as a dependency property that binds two-way by
 * default, and copies every change of that property into its own view model. The constructor
 * creates the view model and makes it the DataContext, so bindings inside the control's XAML read
 * the view model, while outside callers bind to BranelorSpinnerState.
 */
using System.Windows;
using System.Windows.Controls;

namespace CyriVan.BranelorSpinnerControl
{
    public partial class BranelorSpinnerCtrl : UserControl
    {
        public BranelorSpinnerCtrlViewModel viewModel;

        public static readonly DependencyProperty BranelorSpinnerStateProperty = DependencyProperty.Register("BranelorSpinnerState",
                                                                                                         typeof(int),
                                                                                                         typeof(BranelorSpinnerCtrl),
                                                                                                         new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                                                                                       BranelorSpinnerState_Click));

        public int BranelorSpinnerState
        {
            get { return (int)GetValue(BranelorSpinnerStateProperty); }
            set { SetValue(BranelorSpinnerStateProperty, value); }
        }

        /// <summary>
        /// Runs only when the effective value changes, not for the registered default of 0, so the
        /// view model keeps its own initial value until the first real change. It relies on the
        /// constructor having already assigned viewModel.
        /// </summary>
        private static void BranelorSpinnerState_Click(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = d as BranelorSpinnerCtrl;
            target.viewModel.BranelorSpinnerState = target.BranelorSpinnerState;
        }
        
        public BranelorSpinnerCtrl()
        {
            InitializeComponent();
            this.viewModel = new BranelorSpinnerCtrlViewModel();
            this.DataContext = this.viewModel;
        }
    }
}
