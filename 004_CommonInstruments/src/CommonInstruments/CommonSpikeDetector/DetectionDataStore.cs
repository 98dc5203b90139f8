using System;
using System.Collections.Generic;

using GalteLio.Numerics;

namespace CommonInstruments.CommonSpikeDetector
{
    /// <summary>Stores time dependent shared data and threshold estimations which were calculated by the SpikeDetector.</summary>
    public class DetectionDataStore
    {
        /// <summary>Value estimates bassed on the statistic of the raw channel data for each channel which is used for spike detection.</summary>
        public Dictionary<Int32, DescriptiveStatistics> statValEstimates;
        /// <summary>
        /// Per channel, the earliest time in microseconds at which a new spike may be detected. It
        /// is set to the last spike's time plus DeadTime.
        /// </summary>
        public Dictionary<Int32, Int64> nextDetectionTimeStamp;
        /// <summary>
        /// Per channel, the last sample of the previous packet. Null means no packet has been seen
        /// yet.
        /// </summary>
        public Dictionary<int?, int?> lastMeasuredValue;

        public DetectionDataStore()
        {
            statValEstimates = new Dictionary<Int32, DescriptiveStatistics>();
            nextDetectionTimeStamp = new Dictionary<Int32, Int64>();
            lastMeasuredValue = new Dictionary<int?, int?>();
        }
    }
}
