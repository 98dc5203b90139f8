namespace WelraTra.Plots.Series
{
    using System;

    using WelraTra.Plots.Numerics;

    /// <summary>
    /// The ranges of a <see cref="ChannelSeriesSet{TX,TY}"/> and the removal of series by a condition.
    /// </summary>
    public partial class ChannelSeriesSet<TX, TY>
    {
        /// <summary>
        /// Gets the range of the Y values of all series in the set (null while no series holds data).
        /// </summary>
        public IRange YRange
        {
            get
            {
                IRange yRange = null;
                lock (this.SyncRoot)
                {
                    foreach (var series in this.InnerSeries)
                    {
                        // Empty series are skipped, so the result stays null until a series holds
                        // data.
                        if (!series.IsEmpty)
                        {
                            // 0..int.MaxValue covers every point of the series.
                            yRange = RangeFactory.Union(yRange, series.GetWindowedYRange(new IndexRange(0, int.MaxValue)));
                        }
                    }
                }
                return yRange;
            }
        }

        /// <summary>
        /// Gets the range of the Y values of the data points in <paramref name="pointRange"/> of all series in the set.
        /// </summary>
        public IRange GetWindowedYRange(IntegerRange pointRange)
        {
            IRange yRange = null;
            lock (this.SyncRoot)
            {
                // Unlike YRange, empty series are not skipped here.
                foreach (var series in this.InnerSeries)
                {
                    yRange = RangeFactory.Union(yRange, series.GetWindowedYRange(new IndexRange(pointRange.LowerBound, pointRange.UpperBound)));
                }
            }
            return yRange;
        }

        /// <summary>
        /// Removes each series for which <paramref name="predicate"/> is true.
        /// </summary>
        public void RemoveWhere(Func<IChannelSeries<TX, TY>, bool> predicate)
        {
            lock (this.SyncRoot)
            {
                // Walks backwards so that RemoveAt does not shift the indices of series still to
                // be checked.
                for (var i = this.InnerSeries.Count - 1; i >= 0; --i)
                {
                    if (predicate(this.InnerSeries[i]))
                    {
                        this.InnerSeries.RemoveAt(i);
                    }
                }
            }

            // Raised outside the lock, and raised even when nothing was removed.
            this.OnChannelSeriesSetUpdated(new ChannelSeriesSetUpdatedEventArgs(ChannelSeriesUpdateType.SeriesDataChanged));
        }

        /// <summary>
        /// Creates the X range of the set from the smallest and largest X value of its series.
        /// </summary>
        private static IRange CreateXRange(TX xMin, TX xMax)
        {
            return RangeFactory.NewRange(xMin, xMax);
        }
    }
}
