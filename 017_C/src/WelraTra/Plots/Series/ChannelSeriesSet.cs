namespace WelraTra.Plots.Series
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using WelraTra.Helper.Extensions;
    using WelraTra.Plots.Numerics;
    using WelraTra.Plots.Utilities;

    /// <summary>
    /// A set of <see cref="IChannelSeries{TX,TY}"/>s.
    /// </summary>
    /// <typeparam name="TX">The type of the XVaule.</typeparam>
    /// <typeparam name="TY">The type of the YValue.</typeparam>
    public partial class ChannelSeriesSet<TX, TY> : IChannelSeriesSet<TX, TY> where TX : IComparable where TY : IComparable
    {
        internal static readonly IMath<TY> math = GenericMathFactory.CreateMath<TY>();
        private TX xMin;

        private TX xMax;

        private IChannelLayout channelLayout;

        /// <summary>
        /// Gets the inner series.
        /// </summary>
        /// <value>
        /// The inner series.
        /// </value>
        public ObservableCollection<IChannelSeries<TX, TY>> InnerSeries { get; set; }

        /// <summary>
        /// The sync root object.
        /// </summary>
        internal readonly object SyncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSeriesSet{TX,TY}"/> class.
        /// </summary>
        /// <param name="channelLayout">The channel layout.</param>
        public ChannelSeriesSet(IChannelLayout channelLayout)
        {
            this.InnerSeries = new ObservableCollection<IChannelSeries<TX, TY>>();
            this.InnerSeries.CollectionChanged += this.InnerSeriesOnCollectionChanged;
            this.channelLayout = channelLayout;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate
        /// through the collection.
        /// </returns>
        IEnumerator<IChannelSeries> IEnumerable<IChannelSeries>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate
        /// through the collection.
        /// </returns>
        public IEnumerator<IChannelSeries<TX, TY>> GetEnumerator()
        {
            return this.InnerSeries.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of elements contained in the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public int Count => this.InnerSeries.Count;

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to add to the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        public void Add(IChannelSeries<TX, TY> item)
        {
            lock (this.SyncRoot)
            {
                {
                    this.InnerSeries.Add(item);
                }
            }

            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.SeriesDataChanged));
        }

        /// <summary>
        /// Inserts a <see cref="IChannelSeries"/> to the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="channelSeries">The channel series.</param>
        public void Insert(int index, IChannelSeries channelSeries)
        {
            this.Insert(index, (IChannelSeries<TX, TY>)channelSeries);
        }

        void IChannelSeriesSet.Clear()
        {
            this.Clear();
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear()
        {
            lock (this.SyncRoot)
            {
                {
                    this.InnerSeries.ForEach(d =>
                    {
                        d.ChannelSeriesSet = null;
                        d.ChannelSeriesChanged -= this.ChannelSeriesChanged;
                    });
                    this.InnerSeries.Clear();
                }

                this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.ChannelSeriesSetCleared));
            }
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />;
        /// otherwise, false.
        /// </returns>
        public bool Contains(IChannelSeries<TX, TY> item)
        {
            return this.InnerSeries.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(IChannelSeries<TX, TY>[] array, int arrayIndex)
        {
            this.InnerSeries.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <param name="item">The object to remove from the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> was successfully removed from the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.This method also returns
        /// false if
        /// <paramref name="item" /> is not found in the original
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public bool Remove(IChannelSeries<TX, TY> item)
        {
            var result = this.InnerSeries.Remove(item);
            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.SeriesDataChanged));
            return result;
        }

        /// <summary>
        /// Removes at.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveAt(int index)
        {
            lock (this.SyncRoot)
            {
                {
                    this.InnerSeries.RemoveAt(index);
                }

                this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.SeriesDataChanged));
            }
        }

        /// <summary>
        /// Adds a new <see cref="IChannelSeries{X,Y}" />.
        /// </summary>
        /// <typeparam name="TSeries">The type of the new series.</typeparam>
        public TSeries AddSeries<TSeries>()
            where TSeries : IChannelSeries<TX, TY>, new()
        {
            lock (this.SyncRoot)
            {
                {
                    var e = new TSeries { ChannelLayout = this.ChannelLayout };
                    this.Add(e);
                    return e;
                }
            }
        }

        /// <summary>
        /// Removes a series.
        /// </summary>
        /// <param name="series">The series.</param>
        public void RemoveSeries(IChannelSeries<TX, TY> series)
        {
            lock (this.SyncRoot)
            {
                {
                    this.Remove(series);
                }
            }
        }

        /// <summary>
        /// Occurs when [series updated].
        /// </summary>
        public event EventHandler<ChannelSeriesSetUpdatedEventArgs> SeriesUpdated;

        /// <summary>
        /// Gets the minimum of the series' x values in the set.
        /// </summary>
        /// <value>
        /// The minimum x value.
        /// </value>
        public IRange XRange
        {
            get
            {
                lock (this.SyncRoot)
                {
                    this.ComputeXMinMax(this.InnerSeries);
                    return CreateXRange(this.xMin, this.xMax);
                }
            }
        }

        /// <summary>
        /// Gets the channel layout.
        /// </summary>
        /// <value>
        /// The channel layout.
        /// </value>
        public IChannelLayout ChannelLayout
        {
            get { return this.channelLayout; }
        }

        public IChannelSeries Get(int index)
        {
            return this[index];
        }

        public IList BaseXValues
        {
            get
            {
                return null;
            }
        }

        public bool IsBaseXValuesSorted
        {
            get
            {
                if (this.InnerSeries.Count == 0)
                {
                    return false;
                }
                return this.InnerSeries[0].IsSorted;
            }
        }

        public void Add(IChannelSeries channelSeries)
        {
            this.Add((IChannelSeries<TX, TY>)channelSeries);
        }

        public void Remove(IChannelSeries channelSeries)
        {
            this.Remove((IChannelSeries<TX, TY>)channelSeries);
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        /// <returns>
        /// The index of <paramref name="item" /> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(IChannelSeries<TX, TY> item)
        {
            return this.InnerSeries.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item" /> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1" />.</param>
        public void Insert(int index, IChannelSeries<TX, TY> item)
        {
            this.InnerSeries.Insert(index, item);
            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs());
        }

        /// <summary>
        /// Gets or sets the <see cref="IChannelSeries{TX,TY}"/> at the specified index.
        /// </summary>
        /// <value>
        /// The <see cref="IChannelSeries{TX,TY}"/>.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns>The <see cref="IChannelSeries{TX,TY}"/> at the specified index.</returns>
        public IChannelSeries<TX, TY> this[int index]
        {
            get
            {
                return this.InnerSeries[index];
            }

            set
            {
                this.InnerSeries[index] = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is suspended.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is suspended; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuspended => UpdateSuspender.GetIsSuspended(this);

        /// <summary>
        /// Suspends the updates.
        /// </summary>
        public IUpdateSuspender SuspendUpdates()
        {
            // Important to prevent multi threaded calls!
            System.Threading.Monitor.Enter(this);
            return new UpdateSuspender(this);
        }

        /// <summary>
        /// Resumes the updates.
        /// </summary>
        /// <param name="suspender">The suspender.</param>
        public void ResumeUpdates(IUpdateSuspender suspender)
        {
            // Important to prevent multi threaded calls!
            System.Threading.Monitor.Exit(this);
            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.SeriesDataChanged));
        }

        /// <summary>
        /// Decrements the suspend.
        /// </summary>
        public void DecrementSuspend()
        {
        }

        /// <summary>
        /// Called when [channel series set updated].
        /// </summary>
        /// <param name="e">The e.</param>
        protected virtual void OnChannelSeriesSetUpdated(ChannelSeriesSetUpdatedEventArgs e)
        {
            if (UpdateSuspender.GetIsSuspended(this))
            {
                return;
            }

            this.SeriesUpdated?.Invoke(this, e);
        }

        private void ChannelSeriesChanged(object sender, ChannelSeriesChangedEventArgs e)
        {
            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(e.ChannelSeriesUpdateType));
        }

        private void InnerSeriesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var newSeriesToCompute = new List<IChannelSeries<TX, TY>>();

            var notifyOfOutOfRangeUpdate = false;
            {
                if (e.OldItems != null)
                {
                    notifyOfOutOfRangeUpdate = e.OldItems.Count > 0;
                    foreach (var renderableSeriesOld in e.OldItems.Cast<IChannelSeries<TX, TY>>())
                    {
                        renderableSeriesOld.ChannelSeriesSet = null;
                        renderableSeriesOld.ChannelSeriesChanged -= this.ChannelSeriesChanged;
                    }
                }
            }

            // Wire up events for new items.
            foreach (var renderableSeries in this.InnerSeries)
            {
                if (renderableSeries.IsAttached == false)
                {
                    newSeriesToCompute.Add(renderableSeries);
                    renderableSeries.ChannelSeriesSet = this;
                    renderableSeries.ChannelSeriesChanged += this.ChannelSeriesChanged;
                }
            }

            if (this.InnerSeries.Count == 0)
            {
                this.InvalidateXRange();
            }
            else if (notifyOfOutOfRangeUpdate)
            {
                this.InvalidateXRange();
                this.ComputeXMinMax(this.InnerSeries);
            }
            else
            {
                this.ComputeXMinMax(newSeriesToCompute);
            }
        }

        /// <summary>
        /// Computes the parent data range.
        /// </summary>
        /// <param name="series">The series.</param>
        private void ComputeXMinMax(IList<IChannelSeries<TX, TY>> series)
        {
            this.InvalidateXRange();
            foreach (var renderableSeries in series)
            {
                this.xMin = ComparableUtilities.Min(this.xMin, (TX)renderableSeries.XMin);
                this.xMax = ComparableUtilities.Max(this.xMax, (TX)renderableSeries.XMax);
            }
        }

        /// <summary>
        /// Invalidates the x range of the series set.
        /// </summary>
        internal void InvalidateXRange()
        {
            this.xMin = ComparableUtilities.GetComparableMin<TX>();
            this.xMax = ComparableUtilities.GetComparableMax<TX>();
        }
    }
}
