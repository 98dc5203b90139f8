/*
 * Describes a plot's grid panel: channel layout, integer size, border thickness and an optional
 * focused channel.
 */
using System.Windows;
using WelraTra.Plots.Series;

namespace WelraTra.Plots.Axes
{
    public interface IGridPanel
    {
        IChannelLayout ChannelLayout { get; set; }
        int Width { get; }
        int Height { get; }
        Thickness GridThickness { get; set; }
        int? FocusedChannel { get; set; }
    }
}
