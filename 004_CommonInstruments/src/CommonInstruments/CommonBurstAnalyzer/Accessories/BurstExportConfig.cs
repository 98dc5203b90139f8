namespace CommonInstruments.CommonBurstAnalyzer.Accessories
{
    /// <summary>
    /// Which burst tables are written by the <see cref="BurstAsciiExporter"/>.
    /// </summary>
    public class BurstExportConfig
    {
        /// <summary> Write the bursts of each channel. </summary>
        public bool ExportChannelBursts { get; set; } = true;

        /// <summary> Write the network bursts. </summary>
        public bool ExportNetworkBursts { get; set; } = true;
    }

    /// <summary>
    /// Which aggregated burst values are written by the <see cref="BurstAsciiExporter"/>.
    /// </summary>
    public class AggregatedBurstExportConfig
    {
        /// <summary> Write the number of bursts per channel. </summary>
        public bool ExportChannelSummary { get; set; } = true;

        /// <summary> Write the aggregated network burst values of the array. </summary>
        public bool ExportNetworkSummary { get; set; } = true;
    }

    /// <summary>
    /// Configuration of the ASCII export chosen in the <see cref="BurstAsciiExportDialog"/>.
    /// </summary>
    public class BurstAsciiExportConfig
    {
        public BurstExportConfig BurstConfig { get; set; } = new BurstExportConfig();

        public AggregatedBurstExportConfig AggregatedConfig { get; set; } = new AggregatedBurstExportConfig();

        public static BurstAsciiExportConfig CreateFromViewModel(BurstAsciiExportDialogViewModel viewModel)
        {
            return new BurstAsciiExportConfig
            {
                BurstConfig = new BurstExportConfig { ExportChannelBursts = viewModel.ExportChannelBursts, ExportNetworkBursts = viewModel.ExportNetworkBursts },
                AggregatedConfig = new AggregatedBurstExportConfig { ExportChannelSummary = viewModel.ExportChannelSummary, ExportNetworkSummary = viewModel.ExportNetworkSummary }
            };
        }
    }
}
