using System;
using Branelor.NeuroTools.BurstDetectorAlgorithm;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class NetworkBurstEventArgs : EventArgs
    {
        /// <summary>
        /// ID of the array (group) of the network burst detector
        /// </summary>
        public int ID { get; }

        public Burst NetworkBurst { get; }

        public NetworkBurstEventArgs(int id, Burst networkBurst)
        {
            ID = id;
            NetworkBurst = networkBurst;
        }
    }
}
