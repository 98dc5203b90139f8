using System.Windows.Controls;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// The display of the inter-spike interval histograms; its DataContext is a <see cref="SpikeAnalyzerOfflineHistoDisplayViewModel"/>.
    /// </summary>
    public class SpikeAnalyzerOfflineHistoDisplay : UserControl
    {
    }
}
