namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Options of the offline explorers, as set in the application settings
    /// </summary>
    public class OfflineExplorerOptions
    {
        /// <summary>
        /// Read-only after construction; to change the setting, create a new options object.
        /// </summary>
        public OfflineExplorerOptions(bool isPanlabEnabled)
        {
            IsPanlabEnabled = isPanlabEnabled;
        }

        /// <summary>
        /// True when the Panlab SMART event and video files are offered
        /// </summary>
        public bool IsPanlabEnabled { get; }
    }
}
