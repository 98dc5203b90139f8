/*
 * Connects a layout display control to its view model. SetDataContext gives the control, its
 * button panel and both well-array selector children their matching sub-view-models. It also
 * passes each selector object it receives to the sub-view-model bound to that selector.
 */
using CyriVan.Mea6WellArraySelector;
using CyriVan.Mea9WellArraySelector;
using System.Windows.Controls;

namespace CyriVan.MeaLayoutDisplay
{
    /// <summary>
    /// MEA Layout Display Control
    /// </summary>
    public partial class MeaLayoutDisplayCtrl : UserControl
    {
        public MeaLayoutDisplayCtrl()
        {
            // InitializeComponent builds the named XAML children that SetDataContext uses, so
            // SetDataContext can only be called after construction.
            InitializeComponent();
        }

        /// <summary>
        /// Set the DataContext
        /// </summary>
        /// <param name="meaLayoutDisplayCtrlViewModel"></param>
        /// <param name="mea6WellArraySelector"></param>
        /// <param name="mea9WellArraySelector"></param>
        public void SetDataContext(MeaLayoutDisplayCtrlViewModel meaLayoutDisplayCtrlViewModel, Mea6WellArraySelector.Mea6WellArraySelector mea6WellArraySelector, Mea9WellArraySelector.Mea9WellArraySelector mea9WellArraySelector)
        {
            this.DataContext = meaLayoutDisplayCtrlViewModel;
            MeaLayoutButtonPanel.DataContext = meaLayoutDisplayCtrlViewModel.ButtonPanelViewModel;
            // The XAML child element binds to the sub-view-model, while the selector object from
            // the parameter is stored in that same sub-view-model on the next line.
            this.Mea6WellArraySelector.DataContext = meaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel;
            meaLayoutDisplayCtrlViewModel.Mea6WellArraySelectorViewModel.SetMea6WellArraySelector(mea6WellArraySelector);
            this.Mea9WellArraySelector.DataContext = meaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel;
            meaLayoutDisplayCtrlViewModel.Mea9WellArraySelectorViewModel.SetMea9WellArraySelector(mea9WellArraySelector);
        }
    }
}
