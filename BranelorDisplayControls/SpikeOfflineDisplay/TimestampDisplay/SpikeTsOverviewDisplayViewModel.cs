using System.Collections.Generic;
using System.Linq;
using BranelorDisplayControls.Common;
using WelraTra.Plots.Series;

namespace BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// View model of the overview of the spike time stamp display: a trace with its thresholds per channel display.
    /// </summary>
    public class SpikeTsOverviewDisplayViewModel : OverviewDisplayViewModel
    {
        private readonly List<SpikeTraceThresholdsViewModel> traceViewModels = new List<SpikeTraceThresholdsViewModel>();

        /// <summary>
        /// Gets the thresholds of the channel displays.
        /// </summary>
        public IReadOnlyList<SpikeTraceThresholdsViewModel> TraceViewModels
        {
            get { return traceViewModels; }
        }

        /// <summary>
        /// Arranges the channel displays as given, one per slot of a channel.
        /// </summary>
        /// <param name="layout">the channel layout; null removes the displays</param>
        public override void SetLayout(IChannelLayoutDescription layout)
        {
            traceViewModels.Clear();
            if (layout != null)
            {
                foreach (var channel in layout.Channels)
                {
                    foreach (var slot in layout.GetSlotOfChannel(channel))
                    {
                        traceViewModels.Add(new SpikeTraceThresholdsViewModel(new DisplayIdent(slot.Item1, slot.Item2, channel)));
                    }
                }
            }

            base.SetLayout(layout);
        }

        /// <summary>
        /// Gets the thresholds of the display of the channel shown by the given display.
        /// </summary>
        /// <param name="displayIdent">the channel display</param>
        /// <returns>the thresholds; null if the layout has no display of that channel</returns>
        public SpikeTraceThresholdsViewModel GetTraceViewModelForDisplay(DisplayIdent displayIdent)
        {
            return traceViewModels.FirstOrDefault(trace => trace.DisplayIdent.HardwareID == displayIdent.HardwareID);
        }
    }
}
