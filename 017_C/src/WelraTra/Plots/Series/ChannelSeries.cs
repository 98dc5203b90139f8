using System;
using System.Collections.Generic;
using System.Windows;
using WelraTra.Plots.Numerics;


namespace WelraTra.Plots.Series
{
    /// <summary>
    /// Implements base features of <see cref="IChannelSeries<TX,TY>"/> to make implementing new <see cref="IChannelSeries<TX,TY>"/> simpler.
    /// </summary>
    /// <typeparam name="TX">The type for the X column of the data.</typeparam>
    /// <typeparam name="TY">The type for the Y column of the data.</typeparam>
    public abstract class ChannelSeries<TX, TY> : IChannelSeries<TX, TY> where TX : IComparable where TY : IComparable 
    {
        /// <summary>
        /// Clear locks on this object, and SyncRoot hands it out for outside appends and removals.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Gets a read-only collection of X values.
        /// </summary>
        protected abstract IList<TX> XValues { get; }

        /// <summary>
        /// Gets a read-only collection of Y values.
        /// </summary>
        protected abstract IList<TY> YValues { get; }

        /// <summary>
        /// Math provider for the YValue datatype
        /// </summary>
        internal static readonly IMath<TY> YCoordMath = GenericMathFactory.For<TY>();

        /// <summary>
        /// Math provider for the XValue datatype
        /// </summary>
        internal static readonly IMath<TX> XCoordMath = GenericMathFactory.For<TX>();

        /// <summary>
        /// Event notifies if series content is changed..
        /// </summary>
        public event EventHandler<ChannelSeriesChangedEventArgs> ChannelSeriesChanged;
     
        /// <summary>
        /// Provides access to the series synchronization 
        /// handle while appending or removing values programatically.
        /// </summary>
        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        #region IXyDataSeries

        private string seriesName;

        /// <summary>
        /// Gets or sets the Series name
        /// </summary>
        public string SeriesName
        {
            get { return this.seriesName; }
            set
            {
                this.seriesName = value;
                // The event is raised on every set, even when the name is unchanged.
                this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
            }
        }

        private bool isSorted;

        public virtual IChannelLayout ChannelLayout
        {
            get
            {
                return this.channelLayout;
            }
            set
            {
                this.channelLayout = value;
            }
        }

        private IChannelLayout channelLayout;

        public bool IsSorted
        {
            get { return this.isSorted; }
            protected set { this.isSorted = value; }
        }

        protected TY yMin;
        protected TY yMax;
        protected abstract void ClearData();

        /// <summary>
        /// The upper bound is cut to Count - 1, so this covers every point. It rescans the whole
        /// series on each read.
        /// </summary>
        public IComparable YMin { get { return this.GetWindowedYRange(new IndexRange(0, int.MaxValue)).LowerBound; } }

        /// <summary>
        /// Gets the point at which the Y value is at its highest value. 
        /// </summary>
        public IComparable YMax { get { return this.GetWindowedYRange(new IndexRange(0, int.MaxValue)).UpperBound; } }

        /// <summary>
        /// Gets the point at which the X value is at its lowest value.
        /// </summary>
        public abstract IComparable XMin { get; }

        /// <summary>
        /// Gets the point at which the X value is at its highest value.
        /// </summary>
        public abstract IComparable XMax { get; }

        /// <summary>
        /// Gets a readonly value indicating if this <see cref="IChannelSeries"/> is empty
        /// </summary>
        public abstract bool IsEmpty { get; }

        /// <summary>
        /// Gets the number of points contains in this <see cref="IChannelSeries"/>
        /// </summary>
        public abstract int Count { get; }

        #endregion

        public bool IsAttached
        {
            get { return this.ChannelSeriesSet != null; }
        }

        public IChannelSeriesSet<TX, TY> ChannelSeriesSet { get; set; }
        IChannelSeriesSet IChannelSeries.ChannelSeriesSet {
            get { return this.ChannelSeriesSet; }
            // A set that is not an IChannelSeriesSet<TX, TY> throws InvalidCastException. Null
            // passes and detaches the series.
            set { this.ChannelSeriesSet = (IChannelSeriesSet<TX, TY>) value; }
        }

        /// <summary>
        /// Removes all data from the <see cref="IChannelSeries<TX,TY>"/>
        /// </summary>
        public void Clear()
        {
            lock (this.SyncRoot)
            {
                // Extremes are reset to inverted bounds so the first value folded in replaces
                // both. The event is raised while the lock is still held, so handlers run inside
                // it.
                this.ClearData();
                this.yMin = YCoordMath.MaxValue;
                this.yMax = YCoordMath.MinValue;
                this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged | ChannelSeriesUpdateType.SeriesCleared);
            }            
        }
        /// <summary>
        /// Append method. Appends one more points to the x- and y- value stored already in <see cref="IChannelSeries<TX,TY>"/>.
        /// Number of yValues have to be the same number of channels.
        /// </summary>
        /// <param name="x">Tx value to append.</param>
        /// <param name="yValues">Ty values of y data.</param>
        public abstract void Append(TX x, params TY[] yValues);

        /// <summary>
        /// Append method. Appends a collection of points to the x and y series stored already in <see cref="IChannelSeries<TX,TY>"/>.
        /// </summary>
        /// <param name="x">Collection of Tx values to append.</param>
        /// <param name="yValues">Ty values of y data.</param>
        public abstract void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues);

        /// <summary>
        /// Gets the Tick range contained in this <see cref="IChannelSeries"/>
        /// depending on the visible range. Basically, finds the bounds of the supplied
        /// <see cref="visiblerange"/> in indices on the X-axis and ads a little buffer
        /// if possible (a couple of indices before and after)
        /// </summary>
        public abstract Int64Range GetTickRange(IRange visibleRange);

        /// <summary>
        /// Obtains a speed-optimized reference to the underlying series data which can be passed directly to render code.
        /// The reference is guaranteed to live only until the viewportWidth remains at or near the supplied value.
        /// If you keep the reference, when the viewportSize changes you must call ToChannelPointSeries again to obtain
        /// a new reference.
        /// 
        /// The method returns a ChannelPointSeries if there are any points, otherwise it returns null.
        /// </summary>
        public abstract IChannelPointSeries ToChannelPointSeries(ResamplingType resamplingType, Int64Range tickRange, int viewportWidth, bool useXIndices);

        public abstract ChannelSeriesType ChannelSeriesType { get; }
        
        /// <summary>
        /// Creates a clone of the <see cref="IChannelSeries<TX,TY>"/> with the same type and series name, and a copy of the data.
        /// </summary>
        public abstract IChannelSeries<TX, TY> Clone();

        /// <summary>
        /// Invokes the <see cref="ChannelSeriesChanged"/> event
        /// </summary>
        /// <param name="channelSeriesUpdateType">The <see cref="ChannelSeriesUpdateType"/> describing what happened to cause the update</param>
        internal void InvokeChannelSeriesChanged(ChannelSeriesUpdateType channelSeriesUpdateType)
        {
            // The handler is read once into a local so an unsubscribe between the null check and
            // the call cannot make it null.
            var handler = ChannelSeriesChanged;
            if (handler != null) handler(this, new ChannelSeriesChangedEventArgs(channelSeriesUpdateType));
        }

        public abstract TY GetYMinAt(int index, TY existingYMin);

        public abstract TY GetYMaxAt(int index, TY existingYMax);

        /// <summary>
        /// Removes the data point at <paramref name="index"/> of <see cref="XValues"/>.
        /// </summary>
        public abstract void RemoveAt(int index);

        /// <summary>
        /// Removes the data point at <paramref name="x"/>, if there is one.
        /// </summary>
        public void Remove(TX x)
        {
            // IndexOf uses default equality, and only the first matching point is removed.
            var index = this.XValues.IndexOf(x);
            if (index >= 0)
            {
                this.RemoveAt(index);
            }
        }

        /// <summary>
        /// Obtains the Range of the Y values of the data points whose X value lies in <paramref name="xRange"/>
        /// (the visible range, taken to ticks by <see cref="GetTickRange"/>); null if no data point lies there.
        /// </summary>
        public IRange GetWindowedYRange(IRange xRange)
        {
            var tickRange = this.GetTickRange(xRange);
            var xValues = this.XValues;
            int first = -1;
            int last = -1;
            for (int i = 0; i < xValues.Count; ++i)
            {
                var x = System.Convert.ToDouble(xValues[i]);
                // All points are scanned without relying on sort order. first and last are the
                // lowest and highest matching indices, and everything between them is included.
                // For example, X = [2, 9, 3] with ticks [2, 3] gives indices 0 to 2, so the Y of 9
                // counts too.
                if (x < tickRange.LowerBound || x > tickRange.UpperBound)
                {
                    continue;
                }
                if (first < 0)
                {
                    first = i;
                }
                last = i;
            }
            return first < 0 ? null : this.GetWindowedYRange(new IndexRange(first, last));
        }

        /// <summary>
        /// Obtains the Range of the Y values of the data points in <paramref name="xIndexRange"/> (both ends included,
        /// cut to the indices there are): undefined if none is there.
        /// </summary>
        public IRange GetWindowedYRange(IndexRange xIndexRange)
        {
            var yMin = YCoordMath.MaxValue;
            var yMax = YCoordMath.MinValue;
            // With Count 10 and an upper bound of int.MaxValue, last is 9. An empty series gives
            // -1, so the loop is skipped and the inverted start range is returned.
            var last = Math.Min(this.XValues.Count - 1, xIndexRange.UpperBound);
            for (int i = Math.Max(0, xIndexRange.LowerBound); i <= last; ++i)
            {
                // GetYMinAt and GetYMaxAt fold point i into the running extremes.
                yMin = this.GetYMinAt(i, yMin);
                yMax = this.GetYMaxAt(i, yMax);
            }
            return RangeFactory.NewRange(yMin, yMax);
        }

        /// <summary>
        /// Converts a data value to <typeparamref name="T"/>.
        /// </summary>
        protected static T ChangeType<T>(object value)
        {
            // The invariant culture makes string values convert the same way whatever the thread
            // culture is.
            return (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
