namespace BranelorDisplayControls.PsthDisplay
{
    /// <summary>
    /// Settings of the peri-stimulus time histogram display, saved with the PSTH instrument settings.
    /// </summary>
    public class PsthDisplaySettings
    {
    }
}
