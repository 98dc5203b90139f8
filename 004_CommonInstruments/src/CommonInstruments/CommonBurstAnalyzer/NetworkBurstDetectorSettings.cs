/*
 * Holds the settings for network burst detection and writes them to XML through YAXLib. Defaults
 * are filled in only when the constructor gets true; the parameterless constructor leaves every
 * property at its type default. The static helper derives a decision delay from single-channel
 * burst settings, and that delay is kept out of the XML.
 */
using Branelor.NeuroTools;
using NorneMex.Core.Instruments.Accessories;
using System;
using YAXLib;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class NetworkBurstDetectorSettings : Settings
    {
        public NetworkBurstDetectorSettings() : this(false)
        {
        }

        public NetworkBurstDetectorSettings(bool initializeParameters)
        {
            if (initializeParameters)
            {
                SetParameters();
            }
        }

        private void SetParameters()
        {
            Version = 1;
            MinChannelsActive = 10;
            MinSimultaneousChannels = 5;
            MaxSpikeBurstDecisionDelay = CaldaNor.Convert.Time("50 ms");
            SpikeCountMode = NetworkBurstDetectorAlgorithm.enSpikeCountMode.EventsCount;
        }

        public override string GetXmlString()
        {
            return NorneMex.Utilities.YaxSerialization.ToXmlString(this);
        }

        public static long GetMaxSpikeBurstDecisionDelay(BurstDetectorSettings burstSet)
        {
            int minSpikes = burstSet.MinSpikeCount;
            // Clamped at zero so that a minimum spike count below two adds no interval terms.
            int delaySpikes = Math.Max(0, minSpikes - 2);

            // Example: MinSpikeCount 5, MaxIntervalStart 10, MaxIntervalEnd 20 and MinDuration 50
            // give 10 + 3 × 20 = 70, which beats 50.
            return Math.Max(burstSet.MinDuration, burstSet.MaxIntervalStart + delaySpikes * burstSet.MaxIntervalEnd);
        }

        public int MinChannelsActive { get; set; }
        public int MinSimultaneousChannels { get; set; }
        [YAXDontSerialize]
        public long MaxSpikeBurstDecisionDelay { get; set; }
        public NetworkBurstDetectorAlgorithm.enSpikeCountMode SpikeCountMode { get; set; }
    }
}
