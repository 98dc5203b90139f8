using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Segment (e.g. spike cutout or sweep) of one segment entity cut out of its source channels at TimeStamp.
    /// </summary>
    public class DataSegment<T> where T : struct
    {
        public int SegmentID { get; private set; }

        /// <summary>
        /// Time stamp of the segment in µs
        /// </summary>
        public long TimeStamp { get; private set; }

        public bool Last { get; private set; }

        /// <summary>
        /// Samples of the segment for each source channel ID.
        /// </summary>
        public Dictionary<int, T[]> Segments { get; private set; }

        /// <summary>
        /// Tag of the segment, e.g. the threshold crossing or the unit of a sorted spike.
        /// </summary>
        public int Tag { get; private set; }

        /// <summary>
        /// The dictionary maps each source channel ID to its samples. It is kept by reference, so
        /// the caller's later changes to it or its arrays show through.
        /// </summary>
        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag)
        {
            SegmentID = segmentID;
            TimeStamp = timeStamp;
            Last = last;
            Segments = segments;
            Tag = tag;
        }
    }
}
