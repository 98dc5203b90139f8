using SciChart.Charting.Model.DataSeries;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// The inter-spike interval histogram of one channel: X is the begin of a column in ms, Y the number of
    /// intervals in it.
    /// </summary>
    public class SpikeAnalyzerHistoTraceViewModel
    {
        /// <summary>
        /// Creates the empty histogram of a channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public SpikeAnalyzerHistoTraceViewModel(int hardwareID)
        {
            HardwareID = hardwareID;
            Histogram = new XyDataSeries<double, double>();
        }

        /// <summary>
        /// Gets the hardware ID of the channel.
        /// </summary>
        public int HardwareID { get; private set; }

        /// <summary>
        /// Gets the histogram.
        /// </summary>
        public XyDataSeries<double, double> Histogram { get; private set; }
    }
}
