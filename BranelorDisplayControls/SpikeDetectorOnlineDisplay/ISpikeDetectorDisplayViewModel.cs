using System.Collections.Generic;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// What a spike detector tells its display about the thresholds.
    /// </summary>
    public interface ISpikeDetectorDisplayViewModel
    {
        /// <summary>
        /// Shows which thresholds are detected on and their values.
        /// </summary>
        /// <param name="risingThreshold">whether spikes are detected on the rising thresholds</param>
        /// <param name="fallingThreshold">whether spikes are detected on the falling thresholds</param>
        /// <param name="risingThresholdValues">the rising thresholds by hardware ID</param>
        /// <param name="fallingThresholdValues">the falling thresholds by hardware ID</param>
        void ThresholdDetectionStatusChanged(bool risingThreshold, bool fallingThreshold, Dictionary<int, decimal> risingThresholdValues, Dictionary<int, decimal> fallingThresholdValues);

        /// <summary>
        /// Tells that the thresholds were estimated anew from the statistics of the data.
        /// </summary>
        void NewEstimationOfSpikeThresholds();
    }
}
