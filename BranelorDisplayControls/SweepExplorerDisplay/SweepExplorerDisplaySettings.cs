namespace BranelorDisplayControls.SweepExplorerDisplay
{
    /// <summary>
    /// Settings of the sweep explorer display, saved with the explorer settings.
    /// </summary>
    public class SweepExplorerDisplaySettings
    {
        /// <summary>
        /// Creates the settings; one sweep is shown at a time.
        /// </summary>
        public SweepExplorerDisplaySettings()
        {
            OverlayNumber = 1;
        }

        /// <summary>
        /// Gets or sets the number of sweeps shown on top of each other.
        /// </summary>
        public int OverlayNumber { get; set; }
    }
}
