using System;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Describes a ChannelSeries: A series of data points which carry their X and Y values
    /// </summary>
    public interface IChannelSeries
    {
        event EventHandler<ChannelSeriesChangedEventArgs> ChannelSeriesChanged;
        IChannelSeriesSet ChannelSeriesSet { get; set; }
        ChannelSeriesType ChannelSeriesType { get; }

        IChannelLayout ChannelLayout { get; set; }

        string SeriesName { get; set; }

        /// <summary>
        /// The minimum of all <see cref="YMin"/> for the associated <see cref="IChannelSeries"/> in the parent <see cref="IChannelSeriesSet"/>
        /// </summary>
        IComparable YMin { get; }
        /// <summary>
        /// The maximum of all <see cref="YMax"/> for the associated <see cref="IChannelSeries"/> in the parent <see cref="IChannelSeriesSet"/>
        /// </summary>
        IComparable YMax { get; }

        IComparable XMin { get; }
        IComparable XMax { get; }
        /// <summary>
        /// IsEmpty and Count describe the same state: empty means a Count of zero.
        /// </summary>
        bool IsEmpty { get; }
        int Count { get; }

        bool IsSorted { get; }

        /// <summary>
        /// Lock on SyncRoot when reading or writing series data across threads.
        /// </summary>
        object SyncRoot { get; }

        /// <summary>
        /// Converts a visible range into a long tick range, the form ToChannelPointSeries takes.
        /// </summary>
        Int64Range GetTickRange(IRange visibleRange);
        IChannelPointSeries ToChannelPointSeries(ResamplingType resamplingType, Int64Range tickRange, int viewportWidth, bool useXIndices);
        
        /// <summary>
        /// Obtains the Range representing the outer bounds of any channel series items within the specified index range <paramref name="xRange"/>.
        /// </summary>
        /// <param name="xRange">XAxis.ViewportRange</param>
        /// <returns>YAxi range as required for XAxis.XRange</returns>
        IRange GetWindowedYRange(IRange xRange);

        /// <summary>
        /// Overload for an index range rather than a value range.
        /// </summary>
        IRange GetWindowedYRange(IndexRange xIndexRange);
        void Clear();
    }
}
