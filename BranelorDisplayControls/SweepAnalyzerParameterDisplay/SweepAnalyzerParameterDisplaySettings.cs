namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// Settings of the display of the sweep parameters of each channel over time, saved with the sweep analyzer settings.
    /// </summary>
    public class SweepAnalyzerParameterDisplaySettings
    {
    }
}
