using System.Windows.Controls;
using BranelorDisplayControls.SpikeOfflineDisplay.CutoutDisplay;
using BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay;

namespace BranelorDisplayControls.SpikeOfflineDisplay
{
    /// <summary>
    /// The display of the offline spike detector: the raw data with the spike time stamps above the spike cutouts.
    /// </summary>
    public class SpikeOfflineDisplay : UserControl
    {
        /// <summary>
        /// Creates the display.
        /// </summary>
        public SpikeOfflineDisplay()
        {
            SpikeTsDisplay = new SpikeTsDisplay();
            SpikeCutoutDisplay = new SpikeCutoutDisplay();
            var panel = new DockPanel();
            DockPanel.SetDock(SpikeCutoutDisplay, Dock.Bottom);
            panel.Children.Add(SpikeCutoutDisplay);
            panel.Children.Add(SpikeTsDisplay);
            Content = panel;
        }

        /// <summary>
        /// Gets the display of the raw data and the spike time stamps; its DataContext is a <see cref="SpikeTsDisplayViewModel"/>.
        /// </summary>
        public SpikeTsDisplay SpikeTsDisplay { get; private set; }

        /// <summary>
        /// Gets the cutout display; its DataContext is a <see cref="SpikeCutoutDisplayViewModel"/>.
        /// </summary>
        public SpikeCutoutDisplay SpikeCutoutDisplay { get; private set; }
    }
}
