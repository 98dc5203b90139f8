/*
 * Carries per-pass rendering inputs as public fields, with Y converters keyed by axis ID. Because
 * it is a struct, a copy copies the array and dictionary references, so all copies share their
 * contents.
 */
using System.Collections.Generic;
using System.Windows;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Series;

namespace WelraTra.Plots.Rendering
{
    public struct RenderPassContext
    {
        public Size ViewportSize; //always YAxis
        public IRenderableChannelSeries[] RenderableChannelSeries;
        public IChannelPointSeries[] ChannelPointSeries;
        public IChannelSeries[] ChannelSeries;
        public Int64Range[] TickRanges;
        public IChannelLayout ChannelLayout;
        public ICoordinateConverter<double> XCoordinateConverter;

        //  Key is the YAxisID - pour example - Amplitude or Power...
        public IDictionary<string, ICoordinateConverter<double>> YCoordinateCalculators;
    }
}
