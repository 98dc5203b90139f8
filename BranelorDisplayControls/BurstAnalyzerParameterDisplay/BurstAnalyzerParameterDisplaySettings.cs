namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Settings of the display of the parameters of the bursts of each channel, saved with the burst analyzer settings.
    /// </summary>
    public class BurstAnalyzerParameterDisplaySettings
    {
    }
}
