/*
 * Keeps a map from hardware channel ID to an enabled flag for one run of consecutive IDs.
 * UpdateHardwareChannelStates rebuilds the map from NumberOfChannels, so that count must be set
 * first; the other methods read or change single entries.
 */
using System.Collections.Generic;

namespace Branelor.DeviceTools
{
    public class AdcChannelGroup
    {
        public int NumberOfChannels { get; set; }
        public Dictionary<int, bool> HardwareChannelStates { get; private set; }

        public AdcChannelGroup()
        {
            HardwareChannelStates = new Dictionary<int, bool>();
        }

        internal void UpdateHardwareChannelStates(int startingID)
        {
            HardwareChannelStates.Clear();
            for (int i = 0; i < NumberOfChannels; i++)
            {
                // With startingID 8 and NumberOfChannels 4, keys 8 to 11 are added, all enabled.
                HardwareChannelStates.Add(startingID + i, true);
            }
        }

        public bool IsChannelEnabled(int hardwareID)
        {
            return HardwareChannelStates.ContainsKey(hardwareID) && HardwareChannelStates[hardwareID];
        }

        public void EnableChannel(int hardwareID, bool enable)
        {
            // The indexer assignment also adds an ID that is not yet in the map.
            HardwareChannelStates[hardwareID] = enable;
        }

        public List<int> GetAvailableHardwareIDs()
        {
            return new List<int>(HardwareChannelStates.Keys);
        }

        public bool ContainsChannel(int channelID)
        {
            return HardwareChannelStates.ContainsKey(channelID);
        }
    }
}
