namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// Settings of the display of the bursts and spikes of each channel and the network bursts, saved with the burst analyzer settings.
    /// </summary>
    public class BurstAnalyzerDisplaySettings
    {
    }
}
