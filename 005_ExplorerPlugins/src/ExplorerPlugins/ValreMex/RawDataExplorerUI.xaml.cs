/*
 * Code-behind for the raw data explorer view. It moves the data display's X range when the event
 * explorer's cursor changes or an event is selected, and passes panel selections to the view
 * model. DataContext must be a RawDataExplorerViewModel, because the cast throws otherwise.
 */
using System.Windows.Controls;
using BranelorDisplayControls.EventExplorerDisplay;

namespace ExplorerPlugins.ValreMex
{
    public partial class RawDataExplorerUI : UserControl
    {
        private RawDataExplorerViewModel RawDataExplorerViewModel => (RawDataExplorerViewModel) DataContext;

        public RawDataExplorerUI()
        {
            InitializeComponent();
            EventsExplorer.EvtTotalEventCursorPositionChanged += x =>
            {
                RawDataExplorerViewModel.ExplorerDataDisplayVm.SetXRange(x, true);
            };
        }

        private void OnEvtEventSelection(EventElementSelectionEventArgs args)
        {
            // Selections without a coordinate are ignored; otherwise the display jumps to the
            // event's X1.
            if(args.EventCoordinate != null)
                RawDataExplorerViewModel.ExplorerDataDisplayVm.SetXRange(args.EventCoordinate.X1, true);
        }

        private void OnEvtEventDataSelection(EventPanelSelectionEventArgs args)
        {
            RawDataExplorerViewModel.HandleEventPanelSelection(args);
        }
    }
}
