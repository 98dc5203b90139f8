using System.Collections.ObjectModel;
using System.Linq;
using WpfTools.MVVM;

namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// View model of the events explorer: the event panels, the time axis they share and the selected panel.
    /// </summary>
    public class EventsExplorerCtrlViewModel : ViewModelBase
    {
        private readonly EventsExplorerCtrl eventsExplorerCtrl;
        private long leftBorderTime;
        private long rightBorderTime;
        private double totalEventCursorPosition;
        private bool isGroupHeaderVisible;
        private EventPlotData selectedEventPlotItem;

        /// <summary>
        /// Creates the view model without a view.
        /// </summary>
        public EventsExplorerCtrlViewModel()
        {
            EventPlotItems = new ObservableCollection<EventPlotData>();
        }

        /// <summary>
        /// Creates the view model of the given view.
        /// </summary>
        /// <param name="eventsExplorerCtrl">the view, told when the selected panel changes</param>
        public EventsExplorerCtrlViewModel(EventsExplorerCtrl eventsExplorerCtrl) : this()
        {
            this.eventsExplorerCtrl = eventsExplorerCtrl;
        }

        /// <summary>
        /// Gets the event panels.
        /// </summary>
        public ObservableCollection<EventPlotData> EventPlotItems { get; private set; }

        /// <summary>
        /// Gets or sets the begin of the time axis in µs.
        /// </summary>
        public long LeftBorderTime
        {
            get { return leftBorderTime; }
            set
            {
                leftBorderTime = value;
                OnChanged(nameof(LeftBorderTime));
            }
        }

        /// <summary>
        /// Gets or sets the end of the time axis in µs.
        /// </summary>
        public long RightBorderTime
        {
            get { return rightBorderTime; }
            set
            {
                rightBorderTime = value;
                OnChanged(nameof(RightBorderTime));
            }
        }

        /// <summary>
        /// Gets or sets the position of the cursor over all panels in µs.
        /// </summary>
        public double TotalEventCursorPosition
        {
            get { return totalEventCursorPosition; }
            set
            {
                totalEventCursorPosition = value;
                OnChanged(nameof(TotalEventCursorPosition));
            }
        }

        /// <summary>
        /// Gets whether the names of the panel groups are shown.
        /// </summary>
        public bool IsGroupHeaderVisible
        {
            get { return isGroupHeaderVisible; }
        }

        /// <summary>
        /// Gets or sets the selected panel; the view tells the explorer which panel is selected.
        /// </summary>
        public EventPlotData SelectedEventPlotItem
        {
            get { return selectedEventPlotItem; }
            set
            {
                var deselected = selectedEventPlotItem;
                selectedEventPlotItem = value;
                OnChanged(nameof(SelectedEventPlotItem));
                if (value != null)
                {
                    eventsExplorerCtrl?.OnEvtEventPanelSelection(new EventPanelSelectionEventArgs(value.EventName, true));
                }
                else if (deselected != null)
                {
                    eventsExplorerCtrl?.OnEvtEventPanelSelection(new EventPanelSelectionEventArgs(deselected.EventName, false));
                }
            }
        }

        /// <summary>
        /// Shows the event panels found in a recording, group after group.
        /// </summary>
        /// <param name="eventPlotInfos">the event panels</param>
        public void SetEventPlotItems(EventPlotInfos eventPlotInfos)
        {
            SelectedEventPlotItem = null;
            EventPlotItems.Clear();
            foreach (var eventPlotData in eventPlotInfos.EventPlotDataInfos.Values.SelectMany(list => list))
            {
                EventPlotItems.Add(eventPlotData);
            }
        }

        /// <summary>
        /// Sets the time axis of all panels.
        /// </summary>
        /// <param name="leftBorderTime">begin in µs</param>
        /// <param name="rightBorderTime">end in µs</param>
        public void SetToMaxRange(long leftBorderTime, long rightBorderTime)
        {
            LeftBorderTime = leftBorderTime;
            RightBorderTime = rightBorderTime;
            foreach (var eventPlotData in EventPlotItems)
            {
                eventPlotData.LeftBorderTime = leftBorderTime;
                eventPlotData.RightBorderTime = rightBorderTime;
            }
        }

        /// <summary>
        /// Shows or hides the names of the panel groups.
        /// </summary>
        /// <param name="show">true to show them</param>
        public void ShowGroupHeader(bool show)
        {
            isGroupHeaderVisible = show;
            OnChanged(nameof(IsGroupHeaderVisible));
        }

        /// <summary>
        /// Deselects the selected panel.
        /// </summary>
        public void DeselectEventsPanel()
        {
            SelectedEventPlotItem = null;
        }
    }
}
