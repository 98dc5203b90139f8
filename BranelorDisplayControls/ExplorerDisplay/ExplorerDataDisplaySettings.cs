using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// Settings of the raw data explorer display, saved with the explorer settings.
    /// </summary>
    public class ExplorerDataDisplaySettings
    {
        private bool testMode;

        /// <summary>
        /// Creates the settings; the explorer shows one second at a time.
        /// </summary>
        public ExplorerDataDisplaySettings() : this(false)
        {
        }

        /// <summary>
        /// Creates the settings for the given mode.
        /// </summary>
        /// <param name="testMode">whether the program runs in test mode</param>
        public ExplorerDataDisplaySettings(bool testMode)
        {
            this.testMode = testMode;
            ExplorerTimeRangeInterval = new TimeRangeInterval();
        }

        /// <summary>
        /// Gets or sets the width of the time window the explorer shows.
        /// </summary>
        public TimeRangeInterval ExplorerTimeRangeInterval { get; set; }

        /// <summary>
        /// Sets whether the program runs in test mode.
        /// </summary>
        /// <param name="testMode">whether the program runs in test mode</param>
        public void SetTestMode(bool testMode)
        {
            this.testMode = testMode;
        }
    }
}
