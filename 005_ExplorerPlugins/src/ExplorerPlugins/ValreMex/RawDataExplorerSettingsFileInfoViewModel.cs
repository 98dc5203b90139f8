/*
 * A view model over a SettingsFileInfo. IsSelectable is true when any of the base flags
 * HasElectrodeRawData, HasFilterData or HasCrossChannelData is true.
 */
namespace ExplorerPlugins.ValreMex
{
    using Branelor.DataInterface;

    using GalteLio.Persistence;
    using NorneMex;

    public class RawDataExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
    {
        public bool IsSelectable => this.HasElectrodeRawData || this.HasFilterData || this.HasCrossChannelData;

        public RawDataExplorerSettingsFileInfoViewModel(SettingsFileInfo info) : base(info)
        {
        }
    }
}
