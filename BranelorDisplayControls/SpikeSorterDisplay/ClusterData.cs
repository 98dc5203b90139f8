using Branelor.DataStream;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// One sorted spike in the feature space: its first three feature coordinates, its time stamp and unit.
    /// </summary>
    public class ClusterData
    {
        /// <summary>
        /// Creates the point of a spike.
        /// </summary>
        /// <param name="x">first feature coordinate</param>
        /// <param name="y">second feature coordinate</param>
        /// <param name="z">third feature coordinate</param>
        /// <param name="timeStamp">time stamp of the spike in µs, tagged with its unit</param>
        public ClusterData(double x, double y, double z, TimeStamp timeStamp)
        {
            X = x;
            Y = y;
            Z = z;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Gets the first feature coordinate.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Gets the second feature coordinate.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// Gets the third feature coordinate.
        /// </summary>
        public double Z { get; private set; }

        /// <summary>
        /// Gets the time stamp of the spike, tagged with its unit.
        /// </summary>
        public TimeStamp TimeStamp { get; private set; }
    }
}
