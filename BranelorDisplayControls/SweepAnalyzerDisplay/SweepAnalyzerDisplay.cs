using System.Windows.Controls;

namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// The display of the sweeps of each channel with their regions of interest; its DataContext is a <see cref="SweepAnalyzerDisplayViewModel"/>.
    /// </summary>
    public class SweepAnalyzerDisplay : UserControl
    {
    }
}
