using System.Collections.Generic;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// The spike thresholds of the channels of the selected array.
    /// </summary>
    public interface IArraySpikeThresholds
    {
        /// <summary>
        /// Gets the rising thresholds by hardware ID.
        /// </summary>
        Dictionary<int, decimal> RisingThresholdValue { get; }

        /// <summary>
        /// Gets the falling thresholds by hardware ID.
        /// </summary>
        Dictionary<int, decimal> FallingThresholdValue { get; }
    }
}
