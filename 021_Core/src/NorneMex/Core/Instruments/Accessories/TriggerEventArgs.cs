/*
 * Carries one trigger occurrence: its timestamp, source stream, an event ID and an optional GUID
 * taken from the event info.
 */
using NorneMex.Core.Streams;
using System;

namespace NorneMex.Core.Instruments.Accessories
{
    public class TriggerEventArgs : EventArgs
    {
        public long Timestamp { get; }
        public StreamID StreamID { get; }
        public int EventID { get; }
        public Guid? GuidFromEventInfo { get; }

        public TriggerEventArgs(long timestamp, StreamID streamID, int eventID, Guid? guidFromEventInfo = null)
        {
            Timestamp = timestamp;
            StreamID = streamID;
            EventID = eventID;
            GuidFromEventInfo = guidFromEventInfo;
        }

        /// <summary>
        /// Shorthand that sets EventID to -1 and leaves the GUID null.
        /// </summary>
        public TriggerEventArgs(long timestamp, StreamID streamID) : this(timestamp, streamID, -1, null) { }
    }
}
