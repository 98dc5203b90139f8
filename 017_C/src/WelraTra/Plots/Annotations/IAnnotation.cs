/*
 * Declares how plot annotations are placed and attached to a plot: a coordinate mode enum, plus an
 * interface with axis links, attach and visibility hooks, and an Update call that receives the
 * channel layout and the X and Y coordinate converters.
 */
using System;
using System.Collections.Generic;
using WelraTra.Plots.Series;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Annotations
{
    public enum AnnotationCoordinateMode
    {
        Absolute,
        Relative,
        RelativeX,
        RelativeY,
    }

    public interface IAnnotation
    {
        String YAxisID { get; set; }
        bool IsAttached { get; set; }
        bool IsHidden { get; set; }
        IAxis YAxis { get; }
        IEnumerable<IAxis> YAxes { get; }
        IAxis XAxis { get; }
        IChannelPlot ParentPlot { get; set; }
        bool IsResizable { get; }
        object DataContext { get; set; }        
        void Update(IChannelLayout channelLayout, ICoordinateConverter<double> xCoordinateConverter, ICoordinateConverter<double> yCoordinateConverter);
        void OnDetached();
        void OnAttached();
        void Hide();
        void Show();
        bool Refresh();
    }
}
