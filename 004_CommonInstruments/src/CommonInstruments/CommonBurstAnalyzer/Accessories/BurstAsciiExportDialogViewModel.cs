/*
 * Holds the four export switches of the burst ASCII export dialog, all on by default, and calls
 * OnChanged on each set so that bound controls see the new value.
 * BurstAsciiExportConfig.CreateFromViewModel copies the switches into the export configuration.
 */
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace CommonInstruments.CommonBurstAnalyzer.Accessories
{
    /// <summary>
    /// ViewModel of the dialog choosing what the burst ASCII export writes.
    /// </summary>
    public class BurstAsciiExportDialogViewModel : ViewModelBase
    {
        private MeaLayout layout;
        private bool exportChannelBursts = true;
        private bool exportNetworkBursts = true;
        private bool exportChannelSummary = true;
        private bool exportNetworkSummary = true;

        public bool ExportChannelBursts { get => exportChannelBursts; set { exportChannelBursts = value; OnChanged(); } }

        public bool ExportNetworkBursts { get => exportNetworkBursts; set { exportNetworkBursts = value; OnChanged(); } }

        public bool ExportChannelSummary { get => exportChannelSummary; set { exportChannelSummary = value; OnChanged(); } }

        public bool ExportNetworkSummary { get => exportNetworkSummary; set { exportNetworkSummary = value; OnChanged(); } }

        /// <summary>
        /// Stores the layout that HasLayout checks.
        /// </summary>
        public void SetLayout(MeaLayout meaLayout, int arrayIndex)
        {
            layout = meaLayout;
        }

        public bool HasLayout()
        {
            return layout != null;
        }
    }
}
