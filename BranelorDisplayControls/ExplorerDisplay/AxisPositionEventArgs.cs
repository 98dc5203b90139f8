namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// The time window the user moved an explorer display to.
    /// </summary>
    public class AxisPositionEventArgs
    {
        /// <summary>
        /// Creates the event arguments.
        /// </summary>
        /// <param name="leftPos">begin of the window (ms; the sweep explorer gives µs)</param>
        /// <param name="rightPos">end of the window</param>
        public AxisPositionEventArgs(long leftPos, long rightPos)
        {
            LeftPos = leftPos;
            RightPos = rightPos;
        }

        /// <summary>
        /// Gets the begin of the window (ms; the sweep explorer gives µs).
        /// </summary>
        public long LeftPos { get; private set; }

        /// <summary>
        /// Gets the end of the window.
        /// </summary>
        public long RightPos { get; private set; }
    }
}
