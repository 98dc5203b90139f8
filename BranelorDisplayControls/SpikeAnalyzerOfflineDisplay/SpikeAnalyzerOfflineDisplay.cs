using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// The display of the spike analyzer parameters over time; its DataContext is a <see cref="SpikeAnalyzerOfflineDisplayViewModel"/>.
    /// </summary>
    public class SpikeAnalyzerOfflineDisplay : UserControl
    {
    }
}
