namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// Settings of the display of the parameters of the network bursts of each array, saved with the burst analyzer settings.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplaySettings
    {
    }
}
