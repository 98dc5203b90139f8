using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// Time stamp with a tag, e.g. the time of a spike and the unit it was sorted to.
    /// </summary>
    public class TimeStamp
    {
        /// <summary>
        /// Time stamp in µs
        /// </summary>
        public long Timestamp { get; private set; }

        /// <summary>
        /// Tag of the time stamp
        /// </summary>
        public int Tag { get; private set; }

        /// <summary>
        /// Stores both values as given; neither is checked, so negative times and any tag pass
        /// through.
        /// </summary>
        public TimeStamp(long timestamp, int tag)
        {
            Timestamp = timestamp;
            Tag = tag;
        }
    }
}
