namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// Settings of a display of the spike analyzer, saved with the analyzer settings.
    /// </summary>
    public class SpikeAnalyzerDisplaySettings
    {
    }
}
