using System.Collections.Generic;
using System.Linq;

namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// The event panels an explorer found in a recording, grouped by category and trial.
    /// </summary>
    public class EventPlotInfos
    {
        /// <summary>
        /// The categories of events.
        /// </summary>
        public enum EnEventCategory
        {
            Trigger,
            TimeMarker,
            SmartEvents
        }

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public EventPlotInfos()
        {
            EventPlotDataInfos = new Dictionary<EventTrialInfo, List<EventPlotData>>();
        }

        /// <summary>
        /// Gets the event panels by group, in the order the groups were added.
        /// </summary>
        public Dictionary<EventTrialInfo, List<EventPlotData>> EventPlotDataInfos { get; private set; }

        /// <summary>
        /// Gets the number of event panels.
        /// </summary>
        public int EventCount
        {
            get { return EventPlotDataInfos.Values.Sum(list => list.Count); }
        }

        /// <summary>
        /// Adds an event panel to the group of its category that belongs to no trial.
        /// </summary>
        /// <param name="category">category of the events</param>
        /// <param name="eventPlotData">the event panel</param>
        public void Add(EnEventCategory category, EventPlotData eventPlotData)
        {
            Add(new EventTrialInfo(category, 0, string.Empty), eventPlotData);
        }

        /// <summary>
        /// Adds an event panel to the given group.
        /// </summary>
        /// <param name="trialInfo">the group</param>
        /// <param name="eventPlotData">the event panel</param>
        public void Add(EventTrialInfo trialInfo, EventPlotData eventPlotData)
        {
            var key = EventPlotDataInfos.Keys.FirstOrDefault(info => info.Category == trialInfo.Category && info.TrialID == trialInfo.TrialID);
            if (key == null)
            {
                key = trialInfo;
                EventPlotDataInfos.Add(key, new List<EventPlotData>());
            }

            EventPlotDataInfos[key].Add(eventPlotData);
        }

        /// <summary>
        /// Removes the event panels of a category.
        /// </summary>
        /// <param name="category">the category</param>
        public void ClearEventCategory(EnEventCategory category)
        {
            foreach (var key in EventPlotDataInfos.Keys.Where(info => info.Category == category).ToList())
            {
                EventPlotDataInfos.Remove(key);
            }
        }
    }
}
