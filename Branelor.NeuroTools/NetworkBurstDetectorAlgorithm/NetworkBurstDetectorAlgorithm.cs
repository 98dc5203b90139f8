using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.NeuroTools.BurstDetectorAlgorithm;

namespace Branelor.NeuroTools
{
    /// <summary>
    /// Network bursts of an array: a network burst lasts while at least a minimum number of channels burst
    /// at the same time, and is kept when at least a minimum number of channels took part in it.
    /// </summary>
    public static class NetworkBurstDetectorAlgorithm
    {
        /// <summary>
        /// Which spikes are counted for a network burst.
        /// </summary>
        public enum enSpikeCountMode
        {
            /// <summary>
            /// No spikes are counted.
            /// </summary>
            No_Counting,

            /// <summary>
            /// The spikes of each channel while it bursts within the network burst.
            /// </summary>
            Participating,
            enSpikeCountModePerChannel = Participating,

            /// <summary>
            /// All spikes of all channels of the array during the network burst.
            /// </summary>
            Complete_Duration,
            enSpikeCountModeInNetworkBurst = Complete_Duration,
            EventsCount = Complete_Duration
        }

        /// <summary>
        /// Builds the activity of an array from the bursts of its channels: an entry at each time at which
        /// the set of bursting channels changes. A channel bursts from the start of a burst to its last spike
        /// (inclusive); a burst that is not finished goes on beyond the last entry.
        /// </summary>
        /// <param name="channelBursts">Bursts of each channel</param>
        /// <param name="isFinished">True for the bursts whose end is known</param>
        internal static List<ChannelBurstActivity> GetActivity(Dictionary<int, List<Burst>> channelBursts, Func<Burst, bool> isFinished)
        {
            var changes = new SortedDictionary<long, List<Tuple<int, bool>>>();
            foreach (var channel in channelBursts)
            {
                foreach (var burst in channel.Value)
                {
                    AddChange(changes, burst.Timestamp, channel.Key, true);
                    if (isFinished(burst))
                    {
                        AddChange(changes, burst.Timestamp + burst.Duration + 1, channel.Key, false);
                    }
                }
            }

            var activity = new List<ChannelBurstActivity>();
            var bursting = new SortedSet<int>();
            foreach (var change in changes)
            {
                foreach (var channelChange in change.Value)
                {
                    if (channelChange.Item2)
                    {
                        bursting.Add(channelChange.Item1);
                    }
                    else
                    {
                        bursting.Remove(channelChange.Item1);
                    }
                }

                activity.Add(new ChannelBurstActivity(change.Key, bursting.ToList()));
            }

            return activity;
        }

        /// <summary>
        /// Finds the network bursts in the activity of an array.
        /// </summary>
        /// <returns>For each network burst the index of its first activity entry and the index of the entry at
        /// which it is over; -1 for a network burst that is still going on at the last entry.</returns>
        internal static List<Tuple<int, int>> FindNetworkBursts(List<ChannelBurstActivity> activity, int minSimultaneousChannels)
        {
            var networkBursts = new List<Tuple<int, int>>();
            int first = -1;
            for (int i = 0; i < activity.Count; i++)
            {
                bool isNetworkActive = activity[i].BurstingChannels.Count >= minSimultaneousChannels;
                if (isNetworkActive && first < 0)
                {
                    first = i;
                }
                else if (!isNetworkActive && first >= 0)
                {
                    networkBursts.Add(Tuple.Create(first, i));
                    first = -1;
                }
            }

            if (first >= 0)
            {
                networkBursts.Add(Tuple.Create(first, -1));
            }

            return networkBursts;
        }

        /// <summary>
        /// Number of channels that burst in the given part of the activity.
        /// </summary>
        internal static int CountParticipatingChannels(List<ChannelBurstActivity> activity, int first, int end)
        {
            return activity.Skip(first).Take(end - first).SelectMany(e => e.BurstingChannels).Distinct().Count();
        }

        private static void AddChange(SortedDictionary<long, List<Tuple<int, bool>>> changes, long timestamp, int channel, bool starts)
        {
            if (!changes.TryGetValue(timestamp, out var list))
            {
                list = new List<Tuple<int, bool>>();
                changes.Add(timestamp, list);
            }

            list.Add(Tuple.Create(channel, starts));
        }
    }
}
