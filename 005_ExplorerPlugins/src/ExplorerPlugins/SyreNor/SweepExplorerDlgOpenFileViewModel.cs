using ExplorerPlugins.Common.OpenFileDlg;
using GalteLio.Persistence;
using Branelor.DataInterface;
using BranelorDisplayControls.SweepExplorerDisplay;
using NorneMex.Utilities;
using YAXLib;

namespace ExplorerPlugins.SyreNor
{

    /// <summary>
    /// The view model of the dialog to open sweep explorer files.
    /// </summary>
    public class SweepExplorerDlgOpenFileViewModel : DlgOpenFileViewModel
    {
        /// <summary>
        /// Default constructor (needed for the deserialization)
        /// </summary>
        public SweepExplorerDlgOpenFileViewModel()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataFilePath">Path to the data file root directory</param>
        /// <param name="configFilePath">Path to the user config file root directory</param>
        /// <param name="dlg">The dlg file.</param>
        /// <param name="isCampden">Campden mode.</param>
        /// <param name="isVelvomex">Velvomex mode.</param>
        public SweepExplorerDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, bool isCampden, bool isVelvomex) : base(dataFilePath, configFilePath, dlg, EnExplorerType.SweepExplorer, isCampden, isVelvomex)
        {
        }

        /// <summary>
        /// Gets the setting file information view model that can be used in the settings list.
        /// </summary>
        /// <param name="info">The <see cref="SettingsFileInfo"/>.</param>
        /// <returns>A new instance of the <see cref="SettingsFileInfoViewModel"/> attatched to the file info.</returns>
        protected override SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info)
        {
            // Returning the sweep-specific view model lets the settings list use its IsSelectable,
            // which is true only for files that have sweeps. Files without sweeps can still appear
            // in the list but cannot be picked. Any new settings-list behavior for this explorer
            // belongs in that class.
            return new SweepExplorerSettingsFileInfoViewModel(info);
        }
    }
}
