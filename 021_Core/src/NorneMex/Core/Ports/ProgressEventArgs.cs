/*
 * Reports that a stream has progressed up to a timestamp; LastProgress is always false, since only
 * this constructor sets it.
 */
using NorneMex.Core.Streams;
using System;

namespace NorneMex.Core.Ports
{
    public class ProgressEventArgs : EventArgs
    {
        public long TimestampTo { get; private set; }
        public StreamID StreamID { get; private set; }
        public bool LastProgress { get; private set; }

        public ProgressEventArgs(long tsTo, StreamID streamID)
        {
            this.TimestampTo = tsTo;
            this.StreamID = streamID;
            this.LastProgress = false;
        }
    }
}
