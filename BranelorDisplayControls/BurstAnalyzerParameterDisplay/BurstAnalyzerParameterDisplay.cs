using System.Windows.Controls;

namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the parameters of the bursts of each channel; its DataContext is a <see cref="BurstAnalyzerParameterDisplayViewModel"/>.
    /// </summary>
    public class BurstAnalyzerParameterDisplay : UserControl
    {
    }
}
