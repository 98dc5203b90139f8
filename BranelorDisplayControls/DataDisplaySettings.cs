namespace BranelorDisplayControls
{
    /// <summary>
    /// Settings of a data display, saved with the settings of its instrument.
    /// </summary>
    public class DataDisplaySettings
    {
    }
}
