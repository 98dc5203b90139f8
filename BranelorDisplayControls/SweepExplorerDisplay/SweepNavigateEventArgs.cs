namespace BranelorDisplayControls.SweepExplorerDisplay
{
    /// <summary>
    /// The user asked for the next or the previous sweeps.
    /// </summary>
    public class SweepNavigateEventArgs
    {
        /// <summary>
        /// The directions to move in.
        /// </summary>
        public enum EnDirection
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="direction">direction to move in</param>
        /// <param name="numberOfSweeps">number of sweeps to show</param>
        public SweepNavigateEventArgs(EnDirection direction, int numberOfSweeps)
        {
            Direction = direction;
            NumberOfSweeps = numberOfSweeps;
        }

        /// <summary>
        /// Gets the direction to move in.
        /// </summary>
        public EnDirection Direction { get; private set; }

        /// <summary>
        /// Gets the number of sweeps to show.
        /// </summary>
        public int NumberOfSweeps { get; private set; }
    }
}
