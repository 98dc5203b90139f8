using Branelor.DataInterface;
using GalteLio.Persistence;

namespace ExplorerPlugins.SyreNor
{
    /// <summary>
    /// The view model that represents a <see cref="SweepExplorerSettings"/> file.
    /// </summary>
    public class SweepExplorerSettingsFileInfoViewModel : SettingsFileInfoViewModel
    {
        /// <summary>
        /// Gets a value indicating whether a file can be selected or not.
        /// </summary>
        public bool IsSelectable => HasSweeps;

        /// <summary>
        /// Initializes a new instance of the <see cref="SweepExplorerSettingsFileInfoViewModel"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SettingsFileInfo"/> that contains the information about a <see cref="SweepExplorerSettings"/> file.</param>
        public SweepExplorerSettingsFileInfoViewModel(SettingsFileInfo info) : base(info)
        {
        }
    }
}
