using System;
using System.Collections.Generic;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Describes a ChannelSeries: A series of data points which carry their X and Y values
    /// </summary>
    public interface IChannelSeries<TX, TY> : IChannelSeries where TX : IComparable where TY : IComparable
    {        
        bool IsAttached { get; }
        new IChannelSeriesSet<TX, TY> ChannelSeriesSet { get; set; }

        /// <summary>
        /// Append data point
        /// </summary>
        /// <param name="x">Position x where data point is added</param>
        /// <param name="yValues">Params array containing 1 or n yvalues</param>
        void Append(TX x, params TY[] yValues);
        /// <summary>
        /// The bulk overload takes one sequence per Y value, matching the params form of the
        /// single-point Append.
        /// </summary>
        void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues);
        void Remove(TX x);
        void RemoveAt(int index);
        IChannelSeries<TX, TY> Clone();

        /// <summary>
        /// An existing extreme is passed in so the call can fold one more point into a running min
        /// or max.
        /// </summary>
        TY GetYMinAt(int index, TY existingYMin);
        TY GetYMaxAt(int index, TY existingYMax);
    }
}
