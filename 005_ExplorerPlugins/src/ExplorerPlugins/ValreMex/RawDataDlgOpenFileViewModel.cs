/*
 * Adapts the shared open-file dialog view model to the raw data explorer by fixing its explorer
 * type and wrapping settings file information in a raw-data view model.
 */
using ExplorerPlugins.Common.OpenFileDlg;
using GalteLio.Persistence;

namespace ExplorerPlugins.ValreMex
{
    public class RawDataDlgOpenFileViewModel : DlgOpenFileViewModel
    {
        public RawDataDlgOpenFileViewModel()
        {
        }

        /// <summary>
        /// Passes the arguments through unchanged and always supplies RawDataExplorer as the
        /// explorer type.
        /// </summary>
        public RawDataDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg, bool isTormera, bool isVelvomex) : base(dataFilePath, configFilePath, dlg, EnExplorerType.RawDataExplorer, isTormera, isVelvomex)
        {
        }

        /// <summary>
        /// The override returns the raw data explorer's subclass of the settings file view model.
        /// </summary>
        protected override SettingsFileInfoViewModel GetSettingsFileInfoViewModel(Branelor.DataInterface.SettingsFileInfo info)
        {
            return new RawDataExplorerSettingsFileInfoViewModel(info);
        }

    }

}
