using System;
using System.Collections;
using System.Collections.Generic;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Describes a container for a set of <see cref="IChannelSeries"/>.
    /// </summary>
    /// <remarks>
    /// <para>The reason why this container needs to be a set of channel series instead of a single channelseries is that
    /// the series associated with one channel might exhibit different (X and Y) values then other series in this set.</para>
    /// <para>In a feature where the plot might be extended to support different chart views (i.e. scatter plot) a channelseriesset
    /// might be extended by a boolean property 'AlignWithTrigger'.</para>
    /// </remarks>
    public interface IChannelSeriesSet : IEnumerable, ISuspendable, IEnumerable<IChannelSeries>
    {
        /// <summary>
        /// SeriesUpdated reports set-level changes; each series raises its own ChannelSeriesChanged
        /// as well.
        /// </summary>
        event EventHandler<ChannelSeriesSetUpdatedEventArgs> SeriesUpdated;

        IRange XRange { get; }
        IRange YRange { get; }
        IChannelLayout ChannelLayout { get; }

        IChannelSeries Get(int index);

        /// <summary>
        /// Count of IChannelSeries within the ChannelSeriesSet
        /// </summary>
        int Count { get; }

        /// <summary>
        /// The list will contain the BaseX values of the first series.
        /// </summary>
        IList BaseXValues { get; }
        /// <summary>
        /// Refers to the X values of the first series, which BaseXValues lists.
        /// </summary>
        bool IsBaseXValuesSorted { get; }
        void Add(IChannelSeries channelSeries);
        void Remove(IChannelSeries channelSeries);
        void RemoveAt(int index);
        void Insert(int index, IChannelSeries channelSeries);
        void Clear();

        /// <summary>
        /// Takes an integer point range, unlike IChannelSeries, which takes IRange or IndexRange.
        /// </summary>
        IRange GetWindowedYRange(IntegerRange pointRange);
    }

    /// <summary>
    /// Describes a container for a set of <see cref="IChannelSeries{TX,TY}"/>.
    /// </summary>
    /// <remarks>
    /// <para>The reason why this container needs to be a set of channel series instead of a single channelseries is that
    /// the series associated with one channel might exhibit different (X and Y) values then other series in this set.</para>
    /// <para>In a feature where the plot might be extended to support different chart views (i.e. scatter plot) a channelseriesset
    /// might be extended by a boolean property 'AlignWithTrigger'.</para>
    /// </remarks>
    public interface IChannelSeriesSet<TX, TY> : IEnumerable, ISuspendable, IChannelSeriesSet, IList<IChannelSeries<TX, TY>> where TX : IComparable where TY : IComparable
    {
        /// <summary>
        /// Re-declared to settle the ambiguity between the Count inherited from IChannelSeriesSet
        /// and the one inherited from IList.
        /// </summary>
        int Count { get; }
        /// <summary>
        /// The new() constraint lets the set create the series itself and return it typed.
        /// </summary>
        TSeries AddSeries<TSeries>() where TSeries : IChannelSeries<TX, TY>, new();

        void RemoveWhere(System.Func<IChannelSeries<TX, TY>, bool> predicate);
        void RemoveSeries(IChannelSeries<TX, TY> series);
    }
}
