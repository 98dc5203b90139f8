/*
 * View model exposing one integer spinner state, initialised to zero, that calls the base
 * OnChanged on each assignment.
 */
using WpfTools.MVVM;

namespace CyriVan.BranelorSpinnerControl
{
    public class BranelorSpinnerCtrlViewModel : ViewModelBase
    {
        private int branelorSpinnerState;

        #region Public Properties

        public int BranelorSpinnerState
        {
            get { return this.branelorSpinnerState; }
            // No equality check, so setting the same value still calls OnChanged.
            set { this.branelorSpinnerState = value; this.OnChanged(); }
        }

        #endregion

        #region Constructors

        public BranelorSpinnerCtrlViewModel()
        {
            // Goes through the property, so OnChanged also runs during construction.
            this.BranelorSpinnerState = 0;
        }

        #endregion
    }
}
