using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeSorterDisplay
{
    /// <summary>
    /// The display of the spike sorter; its DataContext is a ViewModel.SpikeSorterDisplayViewModel.
    /// </summary>
    public class SpikeSorterDisplay : UserControl
    {
    }
}
