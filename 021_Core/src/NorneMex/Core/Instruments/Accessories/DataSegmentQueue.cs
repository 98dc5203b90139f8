/*
 * A lock-guarded list of data packets that finds the packet whose time range covers a given
 * timestamp. Enqueue appends each packet and tracks the From of the first packet and the To of the
 * latest one. GetPacketWithTimestamp rejects timestamps outside that span before it scans. Both
 * methods read From and To through a cast to DataPacketEventArgs, so entries are expected to be of
 * that type.
 */
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    public class DataSegmentQueue
    {
        private List<DataEventArgs> dataList;
        private object syncLock;

        /// <summary>
        /// Span bounds for quick rejection: lastToTimestamp is the To of the most recently enqueued
        /// packet, and firstFromTimestamp is the From of the packet added while the list was empty.
        /// </summary>
        private long lastToTimestamp;
        private long firstFromTimestamp;
        private const int Tick = 200;

        /// <summary>
        /// Holds the queue to communicate between CLR domains
        /// </summary>
        public DataSegmentQueue()
        {
            dataList = new List<DataEventArgs>();
            syncLock = new object();
        }

        /// <summary>
        /// Checks if the dataList is empty.
        /// </summary>
        /// <returns>true if dataList is empty</returns>
        public bool IsEmpty()
        {
            lock (syncLock)
            {
                return dataList.Count == 0;
            }
        }

        public void Enqueue(DataEventArgs data)
        {
            lock (syncLock)
            {
                var dataPacket = data as DataPacketEventArgs;
                lastToTimestamp = dataPacket.DataPacket.To;
                dataList.Add(data);
                if (dataList.Count == 1)
                    firstFromTimestamp = dataPacket.DataPacket.From;
            }
        }

        public DataEventArgs GetPacketWithTimestamp(long ts)
        {
            lock (syncLock)
            {
                if (ts > lastToTimestamp)
                    return null;

                if (ts < firstFromTimestamp)
                    return null;

                // Scans in insertion order and returns the first packet with From <= ts < To. With
                // packets [0,100) and [100,200), ts 100 returns the second.
                foreach (DataEventArgs dataEventArgs in dataList)
                {
                    var dataPacket = dataEventArgs as DataPacketEventArgs;

                    if (dataPacket.DataPacket.From <= ts )
                    {
                        if (dataPacket.DataPacket.To > ts)
                            return dataEventArgs;
                    }
                }
                return null;
            }
        }
    }
}
