namespace Branelor.DataStream
{
    /// <summary>
    /// Time stamps of one time stamp entity in the time window From..To.
    /// </summary>
    public class DataTimeStamp
    {
        public int TimeStampID { get; private set; }

        /// <summary>
        /// Start of the time window in µs
        /// </summary>
        public long From { get; private set; }

        /// <summary>
        /// End of the time window in µs
        /// </summary>
        public long To { get; private set; }

        public bool Last { get; private set; }
        public TimeStamp[] TimeStamps { get; private set; }

        /// <summary>
        /// From and To are in µs. The time stamp array is kept as passed and is not copied.
        /// </summary>
        public DataTimeStamp(int timeStampID, long from, long to, bool last, TimeStamp[] timeStamps)
        {
            TimeStampID = timeStampID;
            From = from;
            To = to;
            Last = last;
            TimeStamps = timeStamps;
        }
    }
}
