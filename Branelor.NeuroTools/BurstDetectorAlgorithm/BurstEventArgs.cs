using System;

namespace Branelor.NeuroTools.BurstDetectorAlgorithm
{
    public class BurstEventArgs : EventArgs
    {
        /// <summary>
        /// ID of the channel of the burst detector
        /// </summary>
        public int ChannelID { get; }

        public Burst Burst { get; }

        public BurstEventArgs(int channelID, Burst burst)
        {
            ChannelID = channelID;
            Burst = burst;
        }
    }
}
