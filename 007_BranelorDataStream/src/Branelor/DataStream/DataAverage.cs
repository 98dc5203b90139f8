namespace Branelor.DataStream
{
    /// <summary>
    /// Average of one average entity as read from a file.
    /// </summary>
    public class DataAverage<T> where T : struct
    {
        public int AverageID { get; private set; }

        /// <summary>
        /// Time stamp of the average in µs
        /// </summary>
        public long TimeStamp { get; private set; }

        public long FirstSample { get; private set; }
        public bool Last { get; private set; }

        /// <summary>
        /// Averaged samples
        /// </summary>
        public T[] Average { get; private set; }

        /// <summary>
        /// Samples stored after the average
        /// </summary>
        public T[] Data { get; private set; }

        public int FragmentIndex { get; private set; }

        /// <summary>
        /// The arrays are kept as passed and are not copied, so later changes to them by the caller
        /// show through.
        /// </summary>
        public DataAverage(int averageID, long timeStamp, long firstSample, bool last, T[] average, T[] data, int fragmentIndex)
        {
            AverageID = averageID;
            TimeStamp = timeStamp;
            FirstSample = firstSample;
            Last = last;
            Average = average;
            Data = data;
            FragmentIndex = fragmentIndex;
        }
    }
}
