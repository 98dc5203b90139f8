using WpfTools.MVVM;

namespace CyriVan.BranelorSpinnerControl
{
    public class BranelorSpinnerCtrlViewModel : ViewModelBase
    {
        #region Public Properties

        /// <summary>
        /// Plain auto-property with no change notification, so views bound to it are not told when
        /// the control updates it.
        /// </summary>
        public int BranelorSpinnerState { get; set; }

        #endregion

        #region Constructors

        public BranelorSpinnerCtrlViewModel()
        {
            this.BranelorSpinnerState = 0;
        }

        #endregion
    }
}
