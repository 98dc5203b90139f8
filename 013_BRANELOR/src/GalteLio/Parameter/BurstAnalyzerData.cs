/*
 * Immutable records for burst analysis. BurstAnalyzerData holds one burst for an integer Hwid: its
 * timestamp, duration, spike count and spike frequency. BurstAnalyzerAggregatedData holds the
 * totals and means for one ID. Both types set every value once in the constructor and expose only
 * getters.
 */
namespace GalteLio.Parameter
{
    public class BurstAnalyzerData
    {
        public long Duration { get; }
        public int Hwid { get; }
        public int SpikeCount { get; }
        public double SpikeFrequency { get; }
        public long Timestamp { get; }

        /// <summary>
        /// The parameter order (hwid, timestamp, duration, count, frequency) differs from the order
        /// the properties are declared in, so positional callers must follow this signature.
        /// </summary>
        public BurstAnalyzerData(int hwid, long timestamp, long duration, int spikeCount, double spikeFrequency)
        {
            Hwid = hwid;
            Timestamp = timestamp;
            Duration = duration;
            SpikeCount = spikeCount;
            SpikeFrequency = spikeFrequency;
        }
    }

    /// <summary>
    /// The totals are long rather than the int used for a single burst's SpikeCount, so summing
    /// many bursts stays within range.
    /// </summary>
    public class BurstAnalyzerAggregatedData
    {
        public int ID { get; }
        public long TotalSpikeCount { get; }
        public long TotalBurstCount { get; }
        public double MeanDuration { get; }
        public double MeanSpikesInBursts { get; }
        public double MeanSpikeRate { get; }
        public double MeanInterBurstInterval { get; }
        public double PercentageSpikesInBursts { get; }


        public BurstAnalyzerAggregatedData(
            int id,
            long totalSpikeCount,
            long totalBurstCount,
            double meanDuration,
            double meanSpikesInBursts,
            double meanSpikeRate,
            double meanInterBurstInterval,
            double percentageSpikesInBursts)
        {
            ID = id;
            TotalSpikeCount = totalSpikeCount;
            TotalBurstCount = totalBurstCount;
            
            MeanDuration = meanDuration;
            MeanSpikesInBursts = meanSpikesInBursts;
            MeanSpikeRate = meanSpikeRate;
            MeanInterBurstInterval = meanInterBurstInterval;
            PercentageSpikesInBursts = percentageSpikesInBursts;
        }
    }
}
