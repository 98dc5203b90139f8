using System.Collections.ObjectModel;

namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// The Y axes of a <see cref="IChannelPlot"/>.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}
