// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries), written from this project's
// callers; it is not the vendor's code. A series keeps the values appended to it in columns, drops the
// oldest points beyond FifoCapacity, and raises DataSeriesChanged after every change (once per
// SuspendUpdates block). AcceptsUnsortedData is only kept: nothing is drawn, so nothing needs sorted data.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using SciChart.Core.Framework;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// Arguments of the DataSeriesChanged event.
    /// </summary>
    public class DataSeriesChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A data series as a renderable series takes it.
    /// </summary>
    public interface IDataSeries
    {
        /// <summary>
        /// Raised after the values of the series changed.
        /// </summary>
        event EventHandler<DataSeriesChangedEventArgs> DataSeriesChanged;

        /// <summary>
        /// Gets the number of points.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the X values.
        /// </summary>
        IList XValues { get; }

        /// <summary>
        /// Gets the Y values.
        /// </summary>
        IList YValues { get; }

        /// <summary>
        /// Removes all points.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gathers the changes until the returned suspender is disposed.
        /// </summary>
        /// <returns>The suspender to dispose.</returns>
        IUpdateSuspender SuspendUpdates();
    }

    /// <summary>
    /// Base of the data series: an X column and a Y column of equal length.
    /// </summary>
    /// <typeparam name="TX">The type of the X values.</typeparam>
    /// <typeparam name="TY">The type of the Y values.</typeparam>
    public abstract class DataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly SeriesColumn<TX> xValues;
        private readonly SeriesColumn<TY> yValues;
        private int suspendCount;
        private int changedWhileSuspended;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSeries{TX, TY}"/> class.
        /// </summary>
        protected DataSeries()
        {
            this.xValues = new SeriesColumn<TX>(this.OnDataSeriesChanged);
            this.yValues = new SeriesColumn<TY>(this.OnDataSeriesChanged);
        }

        /// <summary>
        /// Raised after the values of the series changed.
        /// </summary>
        public event EventHandler<DataSeriesChangedEventArgs> DataSeriesChanged;

        /// <summary>
        /// Gets the lock that guards the columns.
        /// </summary>
        protected object SyncRoot { get; } = new object();

        /// <summary>
        /// Gets or sets a value indicating whether X values may be appended out of order.
        /// </summary>
        public bool AcceptsUnsortedData { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of points kept; the oldest points are dropped beyond it.
        /// Null keeps all points.
        /// </summary>
        public int? FifoCapacity { get; set; }

        /// <summary>
        /// Gets the number of points.
        /// </summary>
        public int Count
        {
            get { return this.xValues.Count; }
        }

        /// <summary>
        /// Gets the X values.
        /// </summary>
        public IList<TX> XValues
        {
            get { return this.xValues; }
        }

        /// <summary>
        /// Gets the Y values.
        /// </summary>
        public IList<TY> YValues
        {
            get { return this.yValues; }
        }

        IList IDataSeries.XValues
        {
            get { return this.xValues; }
        }

        IList IDataSeries.YValues
        {
            get { return this.yValues; }
        }

        /// <summary>
        /// Gets the largest X value, or null if the series is empty.
        /// </summary>
        public IComparable XMax
        {
            get
            {
                lock (this.SyncRoot)
                {
                    return this.xValues.Values.Count > 0 ? (IComparable)this.xValues.Values.Max() : null;
                }
            }
        }

        /// <summary>
        /// Gets the last Y value, or null if the series is empty.
        /// </summary>
        public IComparable LatestYValue
        {
            get
            {
                lock (this.SyncRoot)
                {
                    var values = this.yValues.Values;
                    return values.Count > 0 ? (IComparable)values[values.Count - 1] : null;
                }
            }
        }

        /// <summary>
        /// Gathers the changes until the returned suspender is disposed, then reports them once.
        /// </summary>
        /// <returns>The suspender to dispose.</returns>
        public IUpdateSuspender SuspendUpdates()
        {
            Interlocked.Increment(ref this.suspendCount);
            return new UpdateSuspender(this);
        }

        /// <summary>
        /// Removes all points.
        /// </summary>
        public void Clear()
        {
            lock (this.SyncRoot)
            {
                this.ClearValues();
            }

            this.OnDataSeriesChanged();
        }

        /// <summary>
        /// Removes the point at the index.
        /// </summary>
        /// <param name="index">The index of the point.</param>
        public void RemoveAt(int index)
        {
            lock (this.SyncRoot)
            {
                this.RemoveValuesAt(index);
            }

            this.OnDataSeriesChanged();
        }

        /// <summary>
        /// Appends one point to the X and Y columns; the caller holds the lock and reports the change.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="y">The Y value.</param>
        protected void AppendValues(TX x, TY y)
        {
            this.xValues.Values.Add(x);
            this.yValues.Values.Add(y);
        }

        /// <summary>
        /// Removes all values of all columns.
        /// </summary>
        protected virtual void ClearValues()
        {
            this.xValues.Values.Clear();
            this.yValues.Values.Clear();
        }

        /// <summary>
        /// Removes the values at the index of all columns.
        /// </summary>
        /// <param name="index">The index of the point.</param>
        protected virtual void RemoveValuesAt(int index)
        {
            this.xValues.Values.RemoveAt(index);
            this.yValues.Values.RemoveAt(index);
        }

        /// <summary>
        /// Removes the first values of all columns.
        /// </summary>
        /// <param name="count">The number of points to remove.</param>
        protected virtual void RemoveOldestValues(int count)
        {
            RemoveFirst(this.xValues.Values, count);
            RemoveFirst(this.yValues.Values, count);
        }

        /// <summary>
        /// Removes the first values of one column (fewer if the column is shorter).
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="values">The column.</param>
        /// <param name="count">The number of values to remove.</param>
        protected static void RemoveFirst<T>(List<T> values, int count)
        {
            values.RemoveRange(0, Math.Min(count, values.Count));
        }

        /// <summary>
        /// Drops the oldest points beyond FifoCapacity; the caller holds the lock.
        /// </summary>
        protected void ApplyFifoCapacity()
        {
            int? capacity = this.FifoCapacity;
            int count = this.xValues.Values.Count;
            if (capacity.HasValue && count > capacity.Value)
            {
                this.RemoveOldestValues(count - Math.Max(0, capacity.Value));
            }
        }

        /// <summary>
        /// Reports a change, or notes it while updates are suspended.
        /// </summary>
        protected void OnDataSeriesChanged()
        {
            if (Volatile.Read(ref this.suspendCount) > 0)
            {
                Interlocked.Exchange(ref this.changedWhileSuspended, 1);
                return;
            }

            this.DataSeriesChanged?.Invoke(this, new DataSeriesChangedEventArgs());
        }

        private void ResumeUpdates()
        {
            if (Interlocked.Decrement(ref this.suspendCount) == 0 && Interlocked.Exchange(ref this.changedWhileSuspended, 0) == 1)
            {
                this.OnDataSeriesChanged();
            }
        }

        /// <summary>
        /// Ends one SuspendUpdates block when disposed (once).
        /// </summary>
        private sealed class UpdateSuspender : IUpdateSuspender
        {
            private DataSeries<TX, TY> series;

            public UpdateSuspender(DataSeries<TX, TY> series)
            {
                this.series = series;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref this.series, null)?.ResumeUpdates();
            }
        }
    }

    /// <summary>
    /// One column of a data series; changes made through it are reported by the series.
    /// </summary>
    /// <typeparam name="T">The value type.</typeparam>
    internal sealed class SeriesColumn<T> : Collection<T>
    {
        private readonly Action changed;

        public SeriesColumn(Action changed) : base(new List<T>())
        {
            this.changed = changed;
        }

        /// <summary>
        /// Gets the underlying list, changed by the series itself without a report per value.
        /// </summary>
        public List<T> Values
        {
            get { return (List<T>)this.Items; }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.changed();
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            this.changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            this.changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            this.changed();
        }
    }

    /// <summary>
    /// A series of X, Y points.
    /// </summary>
    /// <typeparam name="TX">The type of the X values.</typeparam>
    /// <typeparam name="TY">The type of the Y values.</typeparam>
    public class XyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        /// <summary>
        /// Appends one point.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="y">The Y value.</param>
        public void Append(TX x, TY y)
        {
            lock (this.SyncRoot)
            {
                this.AppendValues(x, y);
                this.ApplyFifoCapacity();
            }

            this.OnDataSeriesChanged();
        }

        /// <summary>
        /// Appends the points made of the X and Y values with the same index.
        /// </summary>
        /// <param name="x">The X values.</param>
        /// <param name="y">The Y values, as many as X values.</param>
        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            TX[] xs = x.ToArray();
            TY[] ys = y.ToArray();
            if (xs.Length != ys.Length)
            {
                throw new ArgumentException($"{xs.Length} X values but {ys.Length} Y values were given.");
            }

            lock (this.SyncRoot)
            {
                for (int i = 0; i < xs.Length; i++)
                {
                    this.AppendValues(xs[i], ys[i]);
                }

                this.ApplyFifoCapacity();
            }

            this.OnDataSeriesChanged();
        }
    }

    /// <summary>
    /// A series of X, Y, Y1 points (e.g. a band between two Y values).
    /// </summary>
    /// <typeparam name="TX">The type of the X values.</typeparam>
    /// <typeparam name="TY">The type of the Y and Y1 values.</typeparam>
    public class XyyDataSeries<TX, TY> : DataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly SeriesColumn<TY> y1Values;

        /// <summary>
        /// Initializes a new instance of the <see cref="XyyDataSeries{TX, TY}"/> class.
        /// </summary>
        public XyyDataSeries()
        {
            this.y1Values = new SeriesColumn<TY>(this.OnDataSeriesChanged);
        }

        /// <summary>
        /// Gets the Y1 values.
        /// </summary>
        public IList<TY> Y1Values
        {
            get { return this.y1Values; }
        }

        /// <summary>
        /// Appends one point.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="y">The Y value.</param>
        /// <param name="y1">The Y1 value.</param>
        public void Append(TX x, TY y, TY y1)
        {
            lock (this.SyncRoot)
            {
                this.AppendValues(x, y);
                this.y1Values.Values.Add(y1);
                this.ApplyFifoCapacity();
            }

            this.OnDataSeriesChanged();
        }

        /// <inheritdoc />
        protected override void ClearValues()
        {
            base.ClearValues();
            this.y1Values.Values.Clear();
        }

        /// <inheritdoc />
        protected override void RemoveValuesAt(int index)
        {
            base.RemoveValuesAt(index);
            this.y1Values.Values.RemoveAt(index);
        }

        /// <inheritdoc />
        protected override void RemoveOldestValues(int count)
        {
            base.RemoveOldestValues(count);
            RemoveFirst(this.y1Values.Values, count);
        }
    }
}
