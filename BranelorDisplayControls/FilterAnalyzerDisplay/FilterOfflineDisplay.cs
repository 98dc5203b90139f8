using System.Windows.Controls;

namespace BranelorDisplayControls.FilterAnalyzerDisplay
{
    /// <summary>
    /// The display of the offline filter; its DataContext is a <see cref="FilterOfflineDisplayViewModel"/>.
    /// </summary>
    public class FilterOfflineDisplay : UserControl
    {
    }
}
