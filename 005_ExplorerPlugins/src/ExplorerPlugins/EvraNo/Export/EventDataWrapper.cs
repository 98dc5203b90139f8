/*
 * Adapts an event of the event display to the export interface: a name, whether the user hid it,
 * and its time ranges.
 */
using System.Collections.Generic;
using System.Linq;
using BranelorDisplayControls.EventExplorerDisplay;

namespace ExplorerPlugins.EvraNo.Export {
    /// <summary>
    /// Wraps an event of the event display (<see cref="EventPlotData"/>) for the export.
    /// </summary>
    internal class EventDataWrapper : IEventDataWrapper {
        public EventDataWrapper(EventPlotData eventPlotData) {
            // The display name wins unless it is null or empty, in which case the internal event
            // name is used.
            Name = string.IsNullOrEmpty(eventPlotData.EventDisplayName) ? eventPlotData.EventName : eventPlotData.EventDisplayName;
            HiddenByUser = !eventPlotData.IsVisible;
            // The cast drops any fractional part of each coordinate, so 12.7 becomes 12.
            Events = eventPlotData.EventCoordinatesList.Select(x => new TimeRange((long)x.X1, (long)x.X2)).ToList();
        }

        public string Name { get; }
        public bool HiddenByUser { get; }
        public List<TimeRange> Events { get; }
    }
}
