using System;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// View model of the zoom display of the spike time stamp display: the trace of one channel with its
    /// thresholds, which the user can move.
    /// </summary>
    public class SpikeTsZoomDisplayViewModel : ZoomDisplayViewModel
    {
        private double risingSpikeThreshold = double.NaN;
        private double fallingSpikeThreshold = double.NaN;

        /// <summary>
        /// Raised when the rising threshold of the channel shown was moved.
        /// </summary>
        public event Action<DisplayIdent> EvtRisingThresholdChanged;

        /// <summary>
        /// Raised when the falling threshold of the channel shown was moved.
        /// </summary>
        public event Action<DisplayIdent> EvtFallingThresholdChanged;

        /// <summary>
        /// Gets or sets the rising threshold of the channel shown; setting it tells the detector.
        /// </summary>
        public double RisingSpikeThreshold
        {
            get { return risingSpikeThreshold; }
            set
            {
                risingSpikeThreshold = value;
                OnChanged(nameof(RisingSpikeThreshold));
                EvtRisingThresholdChanged?.Invoke(DisplayIdent);
            }
        }

        /// <summary>
        /// Gets or sets the falling threshold of the channel shown; setting it tells the detector.
        /// </summary>
        public double FallingSpikeThreshold
        {
            get { return fallingSpikeThreshold; }
            set
            {
                fallingSpikeThreshold = value;
                OnChanged(nameof(FallingSpikeThreshold));
                EvtFallingThresholdChanged?.Invoke(DisplayIdent);
            }
        }

        /// <summary>
        /// Shows the thresholds of the channel without telling the detector.
        /// </summary>
        /// <param name="rising">the rising threshold</param>
        /// <param name="falling">the falling threshold</param>
        public void ShowThresholds(double rising, double falling)
        {
            risingSpikeThreshold = rising;
            fallingSpikeThreshold = falling;
            OnChanged(nameof(RisingSpikeThreshold));
            OnChanged(nameof(FallingSpikeThreshold));
        }
    }
}
