using System.Windows.Controls;

namespace BranelorDisplayControls.BurstAnalyzerDisplay
{
    /// <summary>
    /// The display of the bursts and spikes of each channel and the network bursts; its DataContext is a <see cref="BurstAnalyzerDisplayViewModel"/>.
    /// </summary>
    public class BurstAnalyzerDisplay : UserControl
    {
    }
}
