/*
 * Code-behind linking an events explorer to the spike display held by the view model in the
 * DataContext. Cursor moves and event selections set the spike display's X range to the chosen
 * position; panel selections pass to the view model. The DataContext must be a
 * SpikeExplorerViewModel before any handler runs.
 */
using BranelorDisplayControls.EventExplorerDisplay;
using System;
using System.Windows;
using System.Windows.Controls;
using NorneMex.Utilities;

namespace ExplorerPlugins.EvraNo
{
    /// <summary>
    /// Interaction logic for SpikeExplorerUI.xaml
    /// </summary>
    public partial class SpikeExplorerUI : UserControl
    {
        private SpikeExplorerViewModel SpikeExplorerViewModel
        {
            get
            {
                // A DataContext of another type makes this cast throw.
                return (SpikeExplorerViewModel)this.DataContext;
            }
        }

        public SpikeExplorerUI()
        {
            this.InitializeComponent();

            // Subscribed after InitializeComponent, which creates EventsExplorer.
            EventsExplorer.EvtTotalEventCursorPositionChanged += EventsExplorer_EvtTotalEventCursorPositionChanged;

        }

        private void EventsExplorer_EvtTotalEventCursorPositionChanged(Double x)
        {
            SpikeExplorerViewModel.SpikeExplorerDisplayVm.SetXRange(x, true);
        }

        private void EventsExplorer_EvtEventSelection(EventElementSelectionEventArgs e)
        {
            // Selections without a coordinate leave the range unchanged.
            if (e.EventCoordinate != null)
            {
                SpikeExplorerViewModel.SpikeExplorerDisplayVm.SetXRange(e.EventCoordinate.X1, true);
            }
        }

        private void EventsExplorer_EvtEventPanelSelection(EventPanelSelectionEventArgs e)
        {
            SpikeExplorerViewModel.HandleEventPanelSelection(e);         
        }
    }
}
