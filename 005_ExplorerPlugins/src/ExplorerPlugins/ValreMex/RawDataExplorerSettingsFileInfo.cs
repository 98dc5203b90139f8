/*
 * A settings file info type that only passes the settings and raw data file extensions to its
 * SettingsFileInfo base.
 */
namespace ExplorerPlugins.ValreMex
{
    using Branelor.DataInterface;

    public class RawDataExplorerSettingsFileInfo : SettingsFileInfo
    {
        public RawDataExplorerSettingsFileInfo(string settingsFileExtension, string rawDataFileExtension)
            : base(settingsFileExtension, rawDataFileExtension)
        {
        }
    }
}
