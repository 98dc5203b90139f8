namespace BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay
{
    /// <summary>
    /// Settings of the spike cutout display.
    /// </summary>
    public class SpikeCutoutDisplaySettings
    {
    }
}
