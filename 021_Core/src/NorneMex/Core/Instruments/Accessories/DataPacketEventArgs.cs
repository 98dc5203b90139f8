/*
 * Event payloads that tag stream data with its Core.Streams.StreamID and give it one timestamp.
 * DataEventArgs holds the StreamID, which only subclasses can set, and returns -1 from
 * GetTimestamp. Each subclass wraps one kind of data: a raw packet, a segment, a sweep set, an
 * event or a spike timestamp. Each one overrides GetTimestamp to read the time from that data.
 */
using Branelor.DataStream;
using System.Linq;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Base for the payload types below. It has no constructor logic, so StreamID keeps its default
    /// until a subclass constructor assigns it.
    /// </summary>
    public class DataEventArgs
    {
        /// <summary>
        /// StreamID; also used for triggered sweeps to differentiate dataSegments belonging to different sweeps
        /// </summary>
        public Core.Streams.StreamID StreamID { get; protected set; }

        /// <summary>
        /// Returns timestamp of dataPocket, or -1 if it can not be retrieved.
        /// </summary>
        /// <returns></returns>
        public virtual long GetTimestamp() { return -1; }
    }

    public class DataPacketEventArgs : DataEventArgs
    {
        /// <summary>
        /// Packet for integers
        /// </summary>
        public RawDataPacket<int> DataPacket { get; private set; }

        public DataPacketEventArgs(Core.Streams.StreamID streamID, RawDataPacket<int> dataPacket)
        {
            StreamID = streamID;
            DataPacket = dataPacket;
        }

        public override long GetTimestamp()
        {
            // Uses the timestamp of whichever channel key enumerates first and does not look at
            // the other channels. An empty Data makes First() throw InvalidOperationException.
            var firstChannel = DataPacket.Data.Keys.First();
            return DataPacket.Data[firstChannel].TimeStamp;
        }
    }


    public class DataSegmentEventArgs : DataEventArgs
    {
        public DataSegment<int> Segment { get; private set; }

        public DataSegmentEventArgs(Core.Streams.StreamID streamID, DataSegment<int> segment)
        {
            StreamID = streamID;
            Segment = segment;
        }

        public override long GetTimestamp()
        {
            return Segment.TimeStamp;
        }
    }

    public class DataSweepsEventArgs : DataEventArgs
    {
        /// <summary>
        /// From and To bound the time range the sweeps cover, and Sweeps groups lists of segments
        /// under an integer key.
        /// </summary>
        public DataSweepsEventArgs(Core.Streams.StreamID streamID, long from, long to, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataSegment<int>>> sweeps)
        {
            StreamID = streamID;
            From = from;
            To = to;
            Sweeps = sweeps;
        }

        public long From { get; }
        public long To { get; }
        public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataSegment<int>>> Sweeps { get; }

        public override long GetTimestamp()
        {
            // Reports the end of the sweep range, not its start.
            return To;
        }
    }

    public class EventTimestampsEventArgs : DataEventArgs
    {
        public DataEvent<int> Event { get; private set; }

        public EventTimestampsEventArgs(Core.Streams.StreamID streamID, DataEvent<int> evt)
        {
            StreamID = streamID;
            Event = evt;
        }

        public override long GetTimestamp()
        {
            return Event.TimeStamp;
        }
    }

    public class SpikeTimestampsEventArgs : DataEventArgs
    {

        /// <summary>
        /// DataPacket for integers
        /// </summary>
        public DataTimeStamp Timestamp { get; private set; }

        public SpikeTimestampsEventArgs(Core.Streams.StreamID streamID, DataTimeStamp timestamp)
        {
            StreamID = streamID;
            Timestamp = timestamp;
        }

        public override long GetTimestamp()
        {
            // A spike reports the start (From) of its timestamp range.
            return Timestamp.From;
        }
    }
}
