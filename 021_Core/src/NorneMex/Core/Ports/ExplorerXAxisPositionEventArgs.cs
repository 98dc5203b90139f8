/*
 * Carries an x-axis position as an offset and a range, with an optional recording offset and
 * duration.
 */
using System;

namespace NorneMex.Core.Ports
{
    public class ExplorerXAxisPositionEventArgs : EventArgs
    {
        public long Offset { get; }

        public long Range { get; }

        /// <summary>
        /// This and RecordingDuration stay null unless the four-argument constructor is used.
        /// </summary>
        public long? RecordingOffset { get; }

        public long? RecordingDuration { get; }

        public ExplorerXAxisPositionEventArgs(long offset, long range)
        {
            Offset = offset;
            Range = range;
        }

        public ExplorerXAxisPositionEventArgs(
            long offset, long range,
            long recordingOffset, long recordingDuration) : this(offset, range)
        {
            RecordingOffset = recordingOffset;
            RecordingDuration = recordingDuration;
        }
    }
}
