using YAXLib;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// The width of the time window a display shows.
    /// </summary>
    public class TimeRangeInterval
    {
        /// <summary>
        /// Creates a time window of one second.
        /// </summary>
        public TimeRangeInterval() : this(1M)
        {
        }

        /// <summary>
        /// Creates a time window of the given width.
        /// </summary>
        /// <param name="valueInSeconds">width of the window in seconds</param>
        public TimeRangeInterval(decimal valueInSeconds)
        {
            ActualValueInSeconds = valueInSeconds;
        }

        /// <summary>
        /// Gets or sets the width of the window in seconds.
        /// </summary>
        public decimal ActualValueInSeconds { get; set; }

        /// <summary>
        /// Gets the width of the window in µs.
        /// </summary>
        [YAXDontSerialize]
        public long ActualValueInMicroSeconds
        {
            get { return (long)(ActualValueInSeconds * 1000000M); }
        }
    }
}
