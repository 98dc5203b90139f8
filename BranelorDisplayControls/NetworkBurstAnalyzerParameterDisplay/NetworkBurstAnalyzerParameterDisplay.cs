using System.Windows.Controls;

namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the parameters of the network bursts of each array; its DataContext is a <see cref="NetworkBurstAnalyzerParameterDisplayViewModel"/>.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplay : UserControl
    {
    }
}
