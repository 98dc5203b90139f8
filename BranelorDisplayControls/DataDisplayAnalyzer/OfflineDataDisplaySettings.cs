namespace BranelorDisplayControls.DataDisplayAnalyzer
{
    /// <summary>
    /// Settings of the data display of an offline instrument.
    /// </summary>
    public class OfflineDataDisplaySettings
    {
    }
}
