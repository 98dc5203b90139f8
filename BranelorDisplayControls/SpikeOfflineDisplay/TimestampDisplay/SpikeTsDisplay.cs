using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeOfflineDisplay.TimestampDisplay
{
    /// <summary>
    /// The display of the raw data and the spike time stamps; its DataContext is a <see cref="SpikeTsDisplayViewModel"/>.
    /// </summary>
    public class SpikeTsDisplay : UserControl
    {
    }
}
