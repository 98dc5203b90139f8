namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay
{
    /// <summary>
    /// Settings of the display of the raw data and the spike time stamps.
    /// </summary>
    public class RawDataSpikeTsDisplaySetting
    {
    }
}
