using System.Windows.Controls;

namespace BranelorDisplayControls.SweepExplorerDisplay
{
    /// <summary>
    /// The display of the sweep explorer; its DataContext is a <see cref="SweepExplorerDisplayViewModel"/>.
    /// </summary>
    public class SweepExplorerDisplay : UserControl
    {
    }
}
