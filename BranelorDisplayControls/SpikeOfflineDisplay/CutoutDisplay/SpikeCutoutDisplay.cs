using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeOfflineDisplay.CutoutDisplay
{
    /// <summary>
    /// The spike cutout display; its DataContext is a <see cref="SpikeCutoutDisplayViewModel"/>.
    /// </summary>
    public class SpikeCutoutDisplay : UserControl
    {
    }
}
