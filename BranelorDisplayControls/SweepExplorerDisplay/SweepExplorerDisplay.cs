using System.Windows.Controls;

namespace BranelorDisplayControls.SweepExplorerDisplay
{
    /// <summary>
    /// The display of the sweep explorer; its DataContext is a <see cref="SweepExplorerDisplayViewModel"/>.
    /// The user steps to the previous or the next sweeps with its two buttons (the explorer moves forward on Left, back on Right).
    /// </summary>
    public class SweepExplorerDisplay : UserControl
    {
        public SweepExplorerDisplay()
        {
            var navigation = new StackPanel { Orientation = Orientation.Horizontal };
            navigation.Children.Add(NavigationButton("Previous Sweeps", SweepNavigateEventArgs.EnDirection.Right));
            navigation.Children.Add(NavigationButton("Next Sweeps", SweepNavigateEventArgs.EnDirection.Left));
            Content = navigation;
        }

        private Button NavigationButton(string label, SweepNavigateEventArgs.EnDirection direction)
        {
            var button = new Button { Content = label };
            button.Click += (sender, e) => (DataContext as SweepExplorerDisplayViewModel)?.NavigateSweeps(direction);
            return button;
        }
    }
}
