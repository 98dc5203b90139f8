using System;
using System.Windows.Controls;

namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// The events explorer: one panel per event channel; its DataContext is an <see cref="EventsExplorerCtrlViewModel"/>.
    /// </summary>
    public class EventsExplorerCtrl : UserControl
    {
        /// <summary>
        /// Raised when an event was clicked.
        /// </summary>
        public event Action<EventElementSelectionEventArgs> EvtEventSelection;

        /// <summary>
        /// Raised when an event panel was selected or deselected.
        /// </summary>
        public event Action<EventPanelSelectionEventArgs> EvtEventPanelSelection;

        /// <summary>
        /// Raised when the cursor over all panels was moved, with its position in µs.
        /// </summary>
        public event Action<double> EvtTotalEventCursorPositionChanged;

        internal void OnEvtEventPanelSelection(EventPanelSelectionEventArgs args)
        {
            EvtEventPanelSelection?.Invoke(args);
        }
    }
}
