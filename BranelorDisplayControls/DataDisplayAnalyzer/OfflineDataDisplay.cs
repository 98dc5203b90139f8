using System.Windows.Controls;

namespace BranelorDisplayControls.DataDisplayAnalyzer
{
    /// <summary>
    /// The data display of an offline instrument; its DataContext is an <see cref="OfflineDataDisplayViewModel"/>.
    /// </summary>
    public class OfflineDataDisplay : UserControl
    {
    }
}
