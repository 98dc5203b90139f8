using System;
using System.Collections.Generic;
using System.Windows;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// This Interface contains all necessary members to map data onto the viewport.
    /// Methods are designed in a thread-safe manner.
    /// </summary>
    /// <remarks>
    /// As DataStream requires its own representation, the members are created within DataDisplays intefaces anyhow.
    /// </remarks>
    public interface IChannelLayout : IChannelLayoutDescription
    {
        double SeparationGap { get; set; }
        Size ChannelViewport { get; }
        /// <summary>
        /// A channel may occupy several slots, so its offsets come as a list of pairs.
        /// </summary>
        List<Tuple<double, double>> GetOffsetOfChannelInViewport(int channel);
        /// <summary>
        /// Null when the point falls on no channel.
        /// </summary>
        int? GetChannelForViewPortLocation(Point point);
        List<double> GetRowOffsetsInViewport();
        List<double> GetColumnOffsetsInViewport();
        void MapToViewport(Size viewport);
    }
}
