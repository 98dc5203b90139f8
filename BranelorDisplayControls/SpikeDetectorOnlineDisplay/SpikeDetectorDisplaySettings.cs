using BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay;

namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay
{
    /// <summary>
    /// Settings of the displays of the spike detector, saved with the detector settings.
    /// </summary>
    public class SpikeDetectorDisplaySettings
    {
        /// <summary>
        /// Creates the settings.
        /// </summary>
        public SpikeDetectorDisplaySettings()
        {
            RawDataSpikeTsDisplaySetting = new RawDataSpikeTsDisplaySetting();
            SpikeCutoutDisplaySettings = new SpikeCutoutDisplaySettings();
        }

        /// <summary>
        /// Gets or sets the settings of the display of the raw data and spike time stamps.
        /// </summary>
        public RawDataSpikeTsDisplaySetting RawDataSpikeTsDisplaySetting { get; set; }

        /// <summary>
        /// Gets or sets the settings of the cutout display.
        /// </summary>
        public SpikeCutoutDisplaySettings SpikeCutoutDisplaySettings { get; set; }
    }
}
