namespace BranelorDisplayControls.SpikeDisplay
{
    /// <summary>
    /// Settings of the spike explorer display, saved with the explorer settings.
    /// </summary>
    public class SpikeExplorerDisplaySettings
    {
    }
}
