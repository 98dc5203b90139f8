using System;
using System.Collections.Generic;
using WpfTools.MVVM;

namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// One event panel of the events explorer: the events of one event channel.
    /// </summary>
    public class EventPlotData : ViewModelBase
    {
        private List<EventCoordinate> eventCoordinatesList;
        private long leftBorderTime;
        private long rightBorderTime;
        private bool isVisible;

        /// <summary>
        /// Creates the event panel.
        /// </summary>
        /// <param name="id">ID of the panel</param>
        /// <param name="eventName">name of the events</param>
        /// <param name="eventCoordinatesList">the events</param>
        /// <param name="streamGuid">the stream the events come from; empty if from a file</param>
        public EventPlotData(int id, string eventName, List<EventCoordinate> eventCoordinatesList, Guid streamGuid)
        {
            ID = id;
            EventName = eventName;
            this.eventCoordinatesList = eventCoordinatesList;
            StreamGuid = streamGuid;
        }

        /// <summary>
        /// Gets the ID of the panel.
        /// </summary>
        public int ID { get; private set; }

        /// <summary>
        /// Gets or sets the name of the events.
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// Gets or sets the name shown for the events.
        /// </summary>
        public string EventDisplayName { get; set; }

        /// <summary>
        /// Gets or sets the name the user gave the event channel.
        /// </summary>
        public string EventUserName { get; set; }

        /// <summary>
        /// Gets or sets the name of the group the panel is shown in.
        /// </summary>
        public string EventGroupName { get; set; }

        /// <summary>
        /// Gets the stream the events come from.
        /// </summary>
        public Guid StreamGuid { get; private set; }

        /// <summary>
        /// Gets or sets the events.
        /// </summary>
        public List<EventCoordinate> EventCoordinatesList
        {
            get { return eventCoordinatesList; }
            set
            {
                eventCoordinatesList = value;
                OnChanged(nameof(EventCoordinatesList));
            }
        }

        /// <summary>
        /// Gets or sets whether the panel is shown.
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                isVisible = value;
                OnChanged(nameof(IsVisible));
            }
        }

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
    }
}
