/*
 * Adapts the shared open-file dialog to the spike explorer. The dialog view model passes
 * EnExplorerType.SpikeExplorer to its base and wraps each settings file entry in a view model
 * whose IsSelectable is true only when the file has spike cutouts or spike timestamps.
 */
using System.Windows;
using Branelor.DataInterface;
using ExplorerPlugins.Common.OpenFileDlg;
using GalteLio.Persistence;
using NorneMex.Core.Streams;
using MessageBox = System.Windows.MessageBox;

namespace ExplorerPlugins.EvraNo
{
    public class SpikeExplorerDlgOpenFileViewModel : DlgOpenFileViewModel
    {

        public SpikeExplorerDlgOpenFileViewModel()
            : base()
        {

        }

        public SpikeExplorerDlgOpenFileViewModel(string dataFilePath, string configFilePath, DlgOpenFile dlg,  bool isCampden, bool isPanlab)
            : base(dataFilePath, configFilePath, dlg, EnExplorerType.SpikeExplorer, isCampden, isPanlab)
        {
        }

        /// <summary>
        /// Overrides the base factory so that every settings entry is wrapped in the spike-specific
        /// view model, which exposes IsSelectable.
        /// </summary>
        protected override SettingsFileInfoViewModel GetSettingsFileInfoViewModel(SettingsFileInfo info)
        {
            return new SpikeExplorerSettingsFileInfoViewModel(info);
        }
    }

    public class SpikeExplorerSettingsFileInfo : SettingsFileInfo
    {
        public SpikeExplorerSettingsFileInfo(string settingsFileExtension, string spikeDataFileExtension)
            : base(settingsFileExtension, spikeDataFileExtension)
        {
        }
    }

    public class SpikeExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
    {
        public bool IsSelectable
        {
            get
            {
                // An entry with cutouts, timestamps or both can be selected; with neither it
                // cannot, for example when a file holds no spike data at all.
                return HasSpikeCutouts || HasSpikeTimestamps;
            }
        }


        public SpikeExplorerSettingsFileInfoViewModel(SettingsFileInfo info)
            : base(info)
        {
        }
    }
}
