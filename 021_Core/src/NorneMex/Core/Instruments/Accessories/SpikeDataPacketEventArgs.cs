/*
 * Two signals around data processing. StartDataProcessingEventArgs carries a start time, a stop
 * time and whether processing came from the explorer. StopPacketEventsArgs carries only a StreamID
 * and keeps the base GetTimestamp of -1.
 */
using Branelor.DataStream;

namespace NorneMex.Core.Instruments.Accessories
{
    public class StartDataProcessingEventArgs
    {
        public long ExplorerStartTime { get; }
        public long ExplorerStopTime { get; }
        public bool FromExplorer { get; }
        public EnumDataEndType DataEndType => FromExplorer ? EnumDataEndType.Analyzer : EnumDataEndType.Explorer;

        public StartDataProcessingEventArgs(long startTime, long stopTime, bool fromExplorer)
        {
            ExplorerStartTime = startTime;
            ExplorerStopTime = stopTime;
            FromExplorer = fromExplorer;
        }
    }

    public class StopPacketEventsArgs: DataEventArgs
    {
        public StopPacketEventsArgs(Core.Streams.StreamID streamID)
        {
            StreamID = streamID;
        }
    }
}
