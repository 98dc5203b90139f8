using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// Settings of the display of the spike sorter, saved with the sorter settings.
    /// </summary>
    public class SpikeSorterDisplaySettings
    {
        /// <summary>
        /// Creates the settings: one second of spikes on top of each other, ±100 µV.
        /// </summary>
        public SpikeSorterDisplaySettings()
        {
            TimeRangeInterval = new TimeRangeInterval();
            VoltageResolutionInterval = new VoltageResolutionInterval();
        }

        /// <summary>
        /// Gets or sets the time over which the spikes are shown on top of each other.
        /// </summary>
        public TimeRangeInterval TimeRangeInterval { get; set; }

        /// <summary>
        /// Gets or sets the voltage range of the displays.
        /// </summary>
        public VoltageResolutionInterval VoltageResolutionInterval { get; set; }
    }
}
