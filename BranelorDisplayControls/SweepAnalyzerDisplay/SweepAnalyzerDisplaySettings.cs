namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// Settings of the display of the sweeps of each channel with their regions of interest, saved with the sweep analyzer settings.
    /// </summary>
    public class SweepAnalyzerDisplaySettings
    {
    }
}
