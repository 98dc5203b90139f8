namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// An event was clicked in an event panel.
    /// </summary>
    public class EventElementSelectionEventArgs
    {
        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="eventCoordinate">the event; null if none was hit</param>
        public EventElementSelectionEventArgs(EventCoordinate eventCoordinate)
        {
            EventCoordinate = eventCoordinate;
        }

        /// <summary>
        /// Gets the event; null if none was hit.
        /// </summary>
        public EventCoordinate EventCoordinate { get; private set; }
    }
}
