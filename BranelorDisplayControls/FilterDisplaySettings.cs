namespace BranelorDisplayControls
{
    /// <summary>
    /// Settings of the filter display, saved with the settings of the filter instrument.
    /// </summary>
    public class FilterDisplaySettings
    {
    }
}
