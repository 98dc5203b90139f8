/*
 * Plain data holders: ExportEvent stores a pair of long values, and ExportEventData groups a list
 * of them under a display name.
 */
using System.Collections.Generic;

namespace ExplorerPlugins.Common.ExplorerEvents
{
    public class ExportEvent
    {
        public long X1 { get; set; }

        public long X2 { get; set; }
        
        public ExportEvent(long x1, long x2)
        {
            X1 = x1;
            X2 = x2;
        }

    }

    public class ExportEventData
    {
        public string EventDisplayName { get; set; }
        public List<ExportEvent> EventList { get; set; }

        /// <summary>
        /// The list reference is stored as given, so a null list stays null.
        /// </summary>
        public ExportEventData(string eventDisplayName, List<ExportEvent> eventList)
        {
            EventDisplayName = eventDisplayName;
            EventList = eventList;
        }
    }
}
