using System.Collections.Generic;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// The channels of an array that burst from <see cref="Timestamp"/> on, until the next change of activity.
    /// </summary>
    public class ChannelBurstActivity
    {
        /// <summary>
        /// Time stamp in µs from which on the channels burst
        /// </summary>
        public long Timestamp { get; }

        /// <summary>
        /// IDs of the bursting channels
        /// </summary>
        public List<int> BurstingChannels { get; }

        public ChannelBurstActivity(long timestamp, List<int> burstingChannels)
        {
            Timestamp = timestamp;
            BurstingChannels = burstingChannels;
        }
    }
}
