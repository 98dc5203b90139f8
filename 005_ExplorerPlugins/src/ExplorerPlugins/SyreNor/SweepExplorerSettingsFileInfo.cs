using Branelor.DataInterface;

namespace ExplorerPlugins.SyreNor
{
    /// <summary>
    /// Contains information about a SweepExplorer settings file.
    /// </summary>
    public class SweepExplorerSettingsFileInfo : SettingsFileInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingsFileExtension">the settings file extension of the explorer for which this info should be created</param>
        /// <param name="rawDataFileExtension">the raw data file extension of the explorer for which this info should be created</param>
        public SweepExplorerSettingsFileInfo(string settingsFileExtension, string rawDataFileExtension) : base(settingsFileExtension, rawDataFileExtension) { }
    }
}
