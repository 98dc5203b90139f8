using System.Collections.Generic;
using System.Linq;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// View model of the display of the inter-spike interval histograms, one per channel.
    /// </summary>
    public class SpikeAnalyzerOfflineHistoDisplayViewModel : DisplayViewModelBase
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        public SpikeAnalyzerOfflineHistoDisplayViewModel()
        {
            SpikeAnalyzerOfflineHistoOverviewDisplayViewModel = new SpikeAnalyzerOfflineHistoOverviewDisplayViewModel();
        }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public SpikeAnalyzerOfflineHistoOverviewDisplayViewModel SpikeAnalyzerOfflineHistoOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Arranges the histograms as the electrodes of an array.
        /// </summary>
        /// <param name="reinitialize">true to start anew with the layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="meaLayout">the MEA layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize && meaLayout != null)
            {
                SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            }
        }

        /// <summary>
        /// Shows the histograms the analyzer collected.
        /// </summary>
        /// <param name="timeStampIdToHwId">hardware ID of each time stamp stream</param>
        /// <param name="histogramColumnWidthInMicroSecs">width of a column in µs</param>
        /// <param name="histograms">the numbers of intervals per column, by time stamp stream</param>
        public void PlotHistograms(Dictionary<int, long> timeStampIdToHwId, long histogramColumnWidthInMicroSecs, Dictionary<int, long[]> histograms)
        {
            foreach (var histogram in histograms)
            {
                if (!timeStampIdToHwId.TryGetValue(histogram.Key, out var hardwareID))
                {
                    continue;
                }

                var series = SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetOrAddTraceViewModel((int)hardwareID).Histogram;
                series.Clear();
                series.Append(
                    Enumerable.Range(0, histogram.Value.Length).Select(column => column * histogramColumnWidthInMicroSecs / 1000.0),
                    histogram.Value.Select(count => (double)count));
            }
        }

        /// <summary>
        /// Removes the histograms of all channels.
        /// </summary>
        public void ClearAllData()
        {
            SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.ClearHistograms();
        }
    }

    /// <summary>
    /// View model of the overview of the histogram display: the histogram of each channel.
    /// </summary>
    public class SpikeAnalyzerOfflineHistoOverviewDisplayViewModel : OverviewDisplayViewModel
    {
        private readonly Dictionary<int, SpikeAnalyzerHistoTraceViewModel> traceViewModels = new Dictionary<int, SpikeAnalyzerHistoTraceViewModel>();

        /// <summary>
        /// Gets the histogram of the channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <returns>the histogram; null if the channel has none</returns>
        public SpikeAnalyzerHistoTraceViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            traceViewModels.TryGetValue(hardwareID, out var traceViewModel);
            return traceViewModel;
        }

        /// <summary>
        /// Gets the histogram of the channel, made if the channel has none.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <returns>the histogram</returns>
        public SpikeAnalyzerHistoTraceViewModel GetOrAddTraceViewModel(int hardwareID)
        {
            if (!traceViewModels.TryGetValue(hardwareID, out var traceViewModel))
            {
                traceViewModel = new SpikeAnalyzerHistoTraceViewModel(hardwareID);
                traceViewModels.Add(hardwareID, traceViewModel);
            }

            return traceViewModel;
        }

        /// <summary>
        /// Empties the histograms of all channels.
        /// </summary>
        public void ClearHistograms()
        {
            foreach (var traceViewModel in traceViewModels.Values)
            {
                traceViewModel.Histogram.Clear();
            }
        }
    }
}
