namespace BranelorDisplayControls.EventExplorerDisplay
{
    /// <summary>
    /// One event of an event panel: its begin and end in µs.
    /// </summary>
    public class EventCoordinate
    {
        /// <summary>
        /// Creates the event.
        /// </summary>
        /// <param name="x1">begin in µs</param>
        /// <param name="x2">end in µs</param>
        public EventCoordinate(double x1, double x2)
        {
            X1 = x1;
            X2 = x2;
        }

        /// <summary>
        /// Gets the begin in µs.
        /// </summary>
        public double X1 { get; private set; }

        /// <summary>
        /// Gets the end in µs.
        /// </summary>
        public double X2 { get; private set; }
    }
}
