using System.Collections.Generic;

namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// Orders events by their begin.
    /// </summary>
    public class EventCoordinateComparer : IComparer<EventCoordinate>
    {
        /// <inheritdoc />
        public int Compare(EventCoordinate x, EventCoordinate y)
        {
            return x.X1.CompareTo(y.X1);
        }
    }
}
