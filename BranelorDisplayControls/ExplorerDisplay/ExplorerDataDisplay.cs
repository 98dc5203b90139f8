using System.Windows.Controls;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// The display of the raw data explorer; its DataContext is an <see cref="ExplorerDataDisplayViewModel"/>.
    /// </summary>
    public class ExplorerDataDisplay : UserControl
    {
    }
}
