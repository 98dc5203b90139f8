using BranelorDisplayControls.Common;
using WpfTools.MVVM;

namespace BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// The thresholds drawn over the trace of one channel display; NaN where spikes are not detected.
    /// </summary>
    public class SpikeTraceThresholdsViewModel : ViewModelBase
    {
        private double risingSpikeThreshold = double.NaN;
        private double fallingSpikeThreshold = double.NaN;

        /// <summary>
        /// Creates the thresholds of a channel display.
        /// </summary>
        /// <param name="displayIdent">the channel display</param>
        public SpikeTraceThresholdsViewModel(DisplayIdent displayIdent)
        {
            DisplayIdent = displayIdent;
        }

        /// <summary>
        /// Gets the channel display.
        /// </summary>
        public DisplayIdent DisplayIdent { get; private set; }

        /// <summary>
        /// Gets or sets the rising threshold.
        /// </summary>
        public double RisingSpikeThreshold
        {
            get { return risingSpikeThreshold; }
            set
            {
                risingSpikeThreshold = value;
                OnChanged(nameof(RisingSpikeThreshold));
            }
        }

        /// <summary>
        /// Gets or sets the falling threshold.
        /// </summary>
        public double FallingSpikeThreshold
        {
            get { return fallingSpikeThreshold; }
            set
            {
                fallingSpikeThreshold = value;
                OnChanged(nameof(FallingSpikeThreshold));
            }
        }
    }
}
