using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeExplorerDisplay
{
    /// <summary>
    /// The display of the spike explorer; its DataContext is a SpikeDisplay.SpikeExplorerDisplayViewModel.
    /// </summary>
    public class SpikeExplorerDisplay : UserControl
    {
    }
}
