using System.Windows.Controls;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// The display of the sweep parameters of each channel over time; its DataContext is a <see cref="SweepAnalyzerParameterDisplayViewModel"/>.
    /// </summary>
    public class SweepAnalyzerParameterDisplay : UserControl
    {
    }
}
