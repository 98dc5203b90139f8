/*
 * Lists the brushes and colors a theme supplies for the plot's grid, channel backgrounds, tick
 * text, rollover, cursor, rubber band, legend, annotations and axis bands, all as settable
 * properties. A theme can be copied in from another provider or loaded from a resource dictionary.
 */
using System.Windows;
using System.Windows.Media;

namespace WelraTra.Themes
{
    public interface IThemeProvider
    {
        Brush GridBorderBrush { get; set; }
        Brush GridBackgroundBrush { get; set; }
        Brush ChannelPlotBackground { get; set; }
        Brush TickTextBrush { get; set; }
        Brush MajorGridLinesBrush { get; set; }
        Brush MinorGridLinesBrush { get; set; }
        Brush ChannelGridLineBrush { get; set; }
        Brush SelectedChannelBackgroundBrush { get; set; }
        
        Brush ChannelNameBrush { get; set; }
        
        Brush RolloverLineStroke { get; set; }
        Brush RolloverLabelBorderBrush { get; set; }
        Brush RolloverLabelBackgroundBrush { get; set; }

        /// <summary>
        /// The outline, line series, overview fill and axis band entries are Colors rather than
        /// Brushes, so each holds a single solid color value.
        /// </summary>
        Color DefaultColumnOutlineColor { get; set; }
        Brush DefaultColumnFillBrush { get; set; }
        Color DefaultLineSeriesColor { get; set; }
        Brush CursorLabelForeground { get; set; }
        Brush CursorLabelBackgroundBrush { get; set; }
        Brush CursorLabelBorderBrush { get; set; }
        Brush RubberBandFillBrush { get; set; }
        Brush RubberBandStrokeBrush { get; set; }
        Brush CursorLineBrush { get; set; }
        Color OverviewFillColor { get; set; }
        Brush LegendBackgroundBrush { get; set; }
        Brush DefaultTextAnnotationBackground { get; set; }
        Brush DefaultTextAnnotationForeground { get; set; }
        Brush DefaultAxisMarkerAnnotationBackground { get; set; }
        Brush DefaultAxisMarkerAnnotationForeground { get; set; }
        Color AxisBandsFill { get; set; }
        /// <summary>
        /// Taking an IThemeProvider lets one theme object be applied onto another; the next
        /// overload reads a ResourceDictionary instead.
        /// </summary>
        void ApplyTheme(IThemeProvider newTheme);
        void ApplyTheme(ResourceDictionary dictionary);
    }
}
