using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace WelraTra.Plots.Series.Model
{
    /// <summary>
    /// Represents a channel series that stores discretely emitted timestamps for events and creates resample points for these events
    /// </summary>
    /// <typeparam name="TX"></typeparam>
    /// <typeparam name="TY"></typeparam>
    public interface IEventDataChannelSeries<TX, TY> : IChannelSeries, IChannelSeries<TX, TY> where TX : IComparable where TY : IComparable
    {
        /// <summary>
        /// Stamps arrive as TX while the resampler stores long ticks; currentTick is always long.
        /// </summary>
        void AddEventTimeStamps(Dictionary<int, List<TX>> eventTimeStamps, long currentTick);
    }
}
