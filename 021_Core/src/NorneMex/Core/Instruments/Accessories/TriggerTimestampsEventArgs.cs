/*
 * Wraps one integer data event from a trigger stream, together with its stream ID, as
 * DataEventArgs.
 */
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Instruments.Accessories
{
    public class TriggerTimestampsEventArgs : DataEventArgs
    {
        public DataEvent<int> Event { get; private set; }

        public TriggerTimestampsEventArgs(StreamID streamID, DataEvent<int> evt)
        {
            StreamID = streamID;
            Event = evt;
        }
    }
}
