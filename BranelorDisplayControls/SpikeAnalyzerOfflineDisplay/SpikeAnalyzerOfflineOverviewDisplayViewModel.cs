using System.Collections.Generic;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// View model of the overview of a spike analyzer display: the parameter series of each channel.
    /// </summary>
    public class SpikeAnalyzerOfflineOverviewDisplayViewModel : OverviewDisplayViewModel
    {
        private readonly Dictionary<int, SpikeAnalyzerTraceDisplayViewModel> traceViewModels = new Dictionary<int, SpikeAnalyzerTraceDisplayViewModel>();

        /// <summary>
        /// Gets the series of the channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <returns>the series; null if the channel has none</returns>
        public SpikeAnalyzerTraceDisplayViewModel GetTraceViewModelForDisplay(int hardwareID)
        {
            traceViewModels.TryGetValue(hardwareID, out var traceViewModel);
            return traceViewModel;
        }

        /// <summary>
        /// Gets the series of the channel, made if the channel has none.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <returns>the series</returns>
        public SpikeAnalyzerTraceDisplayViewModel GetOrAddTraceViewModel(int hardwareID)
        {
            if (!traceViewModels.TryGetValue(hardwareID, out var traceViewModel))
            {
                traceViewModel = new SpikeAnalyzerTraceDisplayViewModel(hardwareID);
                traceViewModels.Add(hardwareID, traceViewModel);
            }

            return traceViewModel;
        }

        /// <summary>
        /// Removes the series of all channels.
        /// </summary>
        public void RemoveTraceViewModels()
        {
            traceViewModels.Clear();
        }

        /// <summary>
        /// Gets the series of all channels.
        /// </summary>
        public IEnumerable<SpikeAnalyzerTraceDisplayViewModel> TraceViewModels
        {
            get { return traceViewModels.Values; }
        }
    }
}
