namespace Branelor.NeuroTools.BurstDetectorAlgorithm
{
    /// <summary>
    /// A burst of one channel, or a network burst of an array.
    /// </summary>
    public class Burst
    {
        /// <summary>
        /// Start of the burst in µs
        /// </summary>
        public long Timestamp { get; internal set; }

        /// <summary>
        /// Duration of the burst in µs, from its first to its last spike
        /// </summary>
        public long Duration { get; internal set; }

        /// <summary>
        /// Number of spikes in the burst
        /// </summary>
        public int SpikeCount { get; internal set; }

        /// <summary>
        /// Spikes per second in the burst
        /// </summary>
        public double SpikeFrequency => SpikeCount * 1e6 / Duration;

        /// <summary>
        /// True when the burst can no longer grow.
        /// </summary>
        internal bool IsFinished { get; set; }
    }
}
