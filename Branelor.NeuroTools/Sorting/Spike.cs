namespace Branelor.NeuroTools.Sorting
{
    /// <summary>
    /// A spike of one channel: its cutout and its time stamp.
    /// </summary>
    public class Spike
    {
        /// <summary>
        /// Samples of the spike cutout
        /// </summary>
        public int[] Cutout { get; set; }

        /// <summary>
        /// Time stamp of the spike in µs
        /// </summary>
        public long Timestamp { get; set; }
    }
}
