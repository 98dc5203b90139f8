/*
 * Buffers data events per stream so that a time window can be cut out of them later. Streams are
 * registered through AddStream together with their sample rate, and AddData appends events to a
 * stream's list. GetDataPacketsFromTo copies or trims every event that overlaps a window, and
 * CatchUp discards events that lie wholly before a progress timestamp. Each stream's list must
 * hold only the event type matching its StreamID (spike timestamp, event timestamp or data packet
 * args), because the casts are not checked. AddData, ClearAllData, IsEmpty, GetDataPacketsFromTo
 * and CatchUp run under syncLock.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    public class TriggeredDataQueue
    {
        /// <summary>
        /// Events per stream in arrival order, keyed the same way as sampleRates.
        /// </summary>
        private Dictionary<StreamID, List<DataEventArgs>> dataList;
        //map to store the sample rates for each stream

        private Dictionary<StreamID, decimal?> sampleRates;

        private object syncLock;

        public TriggeredDataQueue()
        {
            this.dataList = new Dictionary<StreamID, List<DataEventArgs>>();
            this.sampleRates = new Dictionary<StreamID, decimal?>();
            syncLock = new object();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the stream is already registered.
        /// </summary>
        public void AddStream(StreamID streamID, decimal? sampleRate)
        {
            this.dataList.Add(streamID, new List<DataEventArgs>());
            this.sampleRates.Add(streamID, sampleRate);
        }

        /// <summary>
        /// Replaces the rate, or adds one if the key is absent.
        /// </summary>
        public void SetSampleRate(StreamID streamID, decimal? sampleRate)
        {
            sampleRates[streamID] = sampleRate;
        }

        public void RemoveStream(StreamID streamID)
        {
            this.dataList.Remove(streamID);
            this.sampleRates.Remove(streamID);
        }

        /// <summary>
        /// Throws KeyNotFoundException for a stream that was not registered with AddStream.
        /// </summary>
        public void AddData(StreamID streamID, DataEventArgs args)
        {
            lock (syncLock)
            {
                this.dataList[streamID].Add(args);
            }
        }

        /// <summary>
        /// Empties each list but keeps streams and rates registered.
        /// </summary>
        public void ClearAllData()
        {
            lock (syncLock)
            {
                foreach (var s in dataList)
                {
                    s.Value.Clear();
                }
            }
        }

        /// <summary>
        /// True only when no streams are registered; registered streams with empty lists still
        /// count as non-empty, which is what HasData checks instead.
        /// </summary>
        public bool IsEmpty()
        {
            lock (syncLock)
            {
                return dataList.Count == 0;
            }
        }

        /// <summary>
        /// An event that matches the window exactly is returned as is, and a partial overlap is
        /// returned as a trimmed copy; stored events are not modified.
        /// </summary>
        public List<DataEventArgs> GetDataPacketsFromTo(long from, long to)
        {
            List<DataEventArgs> res = new List<DataEventArgs>();

            lock (syncLock)
            {
                foreach (var pair in dataList)
                {
                    if (pair.Key.StreamType == EnStreamType.Timestamps)
                    {
                        if (pair.Key.SpecificType == EnStreamSpecificType.SpikeTimestamps)
                        {
                            foreach (var item in pair.Value)
                            {
                                SpikeTimestampsEventArgs arg = item as SpikeTimestampsEventArgs;
                                DataTimeStamp timestamp = arg.Timestamp;
                                // Blocks that only touch the window at one end don't overlap and
                                // are skipped.
                                if (timestamp.To <= from || to <= timestamp.From)
                                {
                                    continue;
                                }
                                if (timestamp.From == from && timestamp.To == to)
                                {
                                    res.Add(item);
                                    continue;
                                }

                                long regionFrom = Math.Max(from, timestamp.From);
                                long regionTo = Math.Min(to, timestamp.To);

                                int startIndex = -1;
                                int endIndex = -1;

                                // Assuming ascending order, startIndex ends as the last timestamp
                                // below regionFrom and endIndex as the last one at or below
                                // regionTo. With timestamps 10, 20, 30, 40 and a region from 15 to
                                // 30, startIndex is 0 and endIndex is 2, so 20 and 30 are copied.
                                for (int i = 0; i < timestamp.TimeStamps.Length; i++)
                                {
                                    if (timestamp.TimeStamps[i].Timestamp < regionFrom)
                                    {
                                        startIndex = i;
                                    }
                                    if (timestamp.TimeStamps[i].Timestamp <= regionTo)
                                    {
                                        endIndex = i;
                                    }
                                }

                                int numberOfTimestamps = endIndex - startIndex;
                                // No timestamps fall inside the region, so no trimmed block is
                                // emitted.
                                if (numberOfTimestamps < 1)
                                {
                                    continue;
                                }

                                TimeStamp[] timestamps = new TimeStamp[numberOfTimestamps];
                                Array.Copy(timestamp.TimeStamps, startIndex + 1, timestamps, 0, numberOfTimestamps);

                                StreamID streamID = arg.StreamID;
                                DataTimeStamp newTimestamp = new DataTimeStamp(timestamp.TimeStampID, regionFrom, regionTo, timestamp.Last, timestamps);
                                SpikeTimestampsEventArgs newArg = new SpikeTimestampsEventArgs(streamID, newTimestamp);
                                res.Add(newArg);
                            }
                        }
                        else
                        {
                            foreach (var item in pair.Value)
                            {
                                EventTimestampsEventArgs arg = item as EventTimestampsEventArgs;
                                // Single events use a half-open window: a timestamp equal to from
                                // is included, and one equal to to is not.
                                if (arg.Event.TimeStamp >= from && arg.Event.TimeStamp < to)
                                {
                                    res.Add(arg);
                                }
                            }
                        }
                        continue;
                    }
                    // .Value throws InvalidOperationException if the stream's sample rate is null.
                    decimal sampleRate = this.sampleRates[pair.Key].Value;
                    // Sample step passed to GetCopyFromTo, truncated to int: a rate of 25000 gives
                    // 40, and 30000 gives 33.
                    int tinc = (int)(new decimal(1000000) / sampleRate);
                    foreach (var item in pair.Value)
                    {
                        DataPacketEventArgs arg = item as DataPacketEventArgs;
                        RawDataPacket<int> packet = arg.DataPacket;

                        if (packet.To <= from || to <= packet.From)
                        {
                            continue;
                        }

                        if (packet.From == from && packet.To == to)
                        {
                            res.Add(item);
                            continue;
                        }

                        long regionFrom = Math.Max(from, packet.From);
                        long regionTo = Math.Min(to, packet.To);

                        RawDataPacket<int> copyraw = packet.GetCopyFromTo(regionFrom, regionTo, tinc);

                        DataPacketEventArgs war = new DataPacketEventArgs(arg.StreamID, copyraw);
                        res.Add(war);
                    }
                }
                return res;
            }
        }

        /// <summary>
        /// Removes spike blocks that end before lastProgressTimestamp, single events that lie
        /// before it, and packets that end at or before it.
        /// </summary>
        public void CatchUp(long lastProgressTimestamp)
        {
            lock (syncLock)
            {
                foreach (var pair in dataList)
                {
                    if (pair.Key.StreamType == EnStreamType.Timestamps)
                    {
                        var tferList = new List<DataEventArgs>();
                        if (pair.Key.SpecificType == EnStreamSpecificType.SpikeTimestamps)
                        {
                            foreach (var item in pair.Value)
                            {
                                var arg = item as SpikeTimestampsEventArgs;
                                if (arg.Timestamp.To < lastProgressTimestamp)
                                {
                                    tferList.Add(item);
                                }
                            }
                        }
                        else
                        {
                            foreach (var item in pair.Value)
                            {
                                var arg = item as EventTimestampsEventArgs;
                                if (arg.Event.TimeStamp < lastProgressTimestamp)
                                {
                                    tferList.Add(item);
                                }
                            }
                        }
                        // Removal happens after the scan because changing a List<T> during foreach
                        // throws InvalidOperationException.
                        foreach (var item in tferList)
                        {
                            pair.Value.Remove(item);
                        }
                        continue;
                    }

                    var packetList = new List<DataEventArgs>();
                    foreach (var item in pair.Value)
                    {
                        var arg = item as DataPacketEventArgs;
                        if (arg.DataPacket.To <= lastProgressTimestamp)
                        {
                            packetList.Add(item);
                        }
                    }
                    foreach (var item in packetList)
                    {
                        pair.Value.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 when no stream is registered; otherwise an unregistered streamID throws
        /// KeyNotFoundException.
        /// </summary>
        public int GetNumberOfPackets(StreamID streamID)
        {
            if (dataList.Count == 0)
            {
                return 0;
            }
            else return dataList[streamID].Count;
        }

        /// <summary>
        /// Returns a copy of the keys, so the list stays valid if streams are added or removed
        /// afterwards.
        /// </summary>
        public List<StreamID> GetStreamIDs()
        {
            return new List<StreamID>(dataList.Keys);
        }

        public bool HasData()
        {
            foreach (var kvp in dataList)
            {
                if (kvp.Value.Count > 0)
                    return true;
            }
            return false;
        }
    }
}
