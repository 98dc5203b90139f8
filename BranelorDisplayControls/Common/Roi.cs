namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// A region of interest in a sweep: the time window the sweep analyzer evaluates.
    /// </summary>
    public class Roi
    {
        /// <summary>
        /// For the deserialization.
        /// </summary>
        public Roi()
        {
        }

        /// <summary>
        /// Creates a region of interest.
        /// </summary>
        /// <param name="start">begin of the region in ns after the sweep start</param>
        /// <param name="end">end of the region in ns after the sweep start</param>
        public Roi(long start, long end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Gets or sets the begin of the region in ns after the sweep start.
        /// </summary>
        public long Start { get; set; }

        /// <summary>
        /// Gets or sets the end of the region in ns after the sweep start.
        /// </summary>
        public long End { get; set; }
    }
}
