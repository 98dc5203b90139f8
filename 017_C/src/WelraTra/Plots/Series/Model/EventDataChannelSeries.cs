namespace WelraTra.Plots.Series.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using WelraTra.Plots.Numerics;
    using WelraTra.Plots.Numerics.Resampler;

    /// <summary>
    /// A channel series with event data.
    /// </summary>
    /// <typeparam name="TX">The type of the XVaule.</typeparam>
    /// <typeparam name="TY">The type of the YValue.</typeparam>
    public class EventDataChannelSeries<TX, TY> : ChannelSeries<TX, TY>, IEventDataChannelSeries<TX, TY>, IBufferedEventSeries
        where TX : IComparable
        where TY : IComparable
    {
        /// <summary>
        /// Created only when TX is long and a layout is set. Members that use it need both.
        /// </summary>
        private IResamplerEventData resampler;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventDataChannelSeries{TX,TY}"/> class.
        /// </summary>
        public EventDataChannelSeries()
        {
            this.IsSorted = true;
        }

        public override IChannelLayout ChannelLayout
        {
            get
            {
                return base.ChannelLayout;
            }

            set
            {
                base.ChannelLayout = value;
                // Each layout assignment creates a new resampler, which drops any buffered events.
                if (this.ChannelLayout != null)
                {
                    if (typeof(TX) == typeof(long))
                    {
                        this.resampler = new ResamplerEventData(this.ChannelLayout.Channels);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the event time stamps.
        /// </summary>
        /// <param name="eventTimeStamps">The event time stamps.</param>
        public void AddEventTimeStamps(Dictionary<int, List<TX>> eventTimeStamps, long currentTick)
        {
            // Matches only when TX is long. For any other type the call is ignored.
            if (eventTimeStamps is Dictionary<int, List<long>>)
            {
                resampler.AddEventTimeStamps(eventTimeStamps as Dictionary<int, List<long>>, currentTick);
            }
        }

        public override ChannelSeriesType ChannelSeriesType => ChannelSeriesType.EventData;

        /// <summary>
        /// Clears the data.
        /// </summary>
        protected override void ClearData()
        {
            this.resampler.Clear();
        }

        /// <summary>
        /// Maximum and minimum X value of stored in the series.
        /// </summary>
        /// <value>
        /// The x minimum.
        /// </value>
        public override IComparable XMin
        {
            get
            {
                return this.resampler.XMin;
            }
        }

        /// <summary>
        /// Maximum and minimum X value of stored in the series.
        /// </summary>
        /// <value>
        /// The x maximum.
        /// </value>
        public override IComparable XMax
        {
            get
            {
                return this.resampler.XMax;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is empty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is empty; otherwise, <c>false</c>.
        /// </value>
        public override bool IsEmpty
        {
            get { return this.resampler.IsEmpty(); }
        }

        /// <summary>
        /// Gets the number of DataPoints or Events in series.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public override int Count => this.resampler.Count();

        /// <summary>
        /// Gets the tick range from series x range.
        /// </summary>
        /// <param name="visibleRange">The visible range.</param>
        /// <returns>
        /// The <see cref="Int64Range" />.
        /// </returns>
        public override Int64Range GetTickRange(IRange visibleRange)
        {
            //we need tick conversion because resampler uses ticks!
            //visibleRange of x minutes => 60*10^18
            var lowerBoundTick = (long)((double)visibleRange.LowerBound * 1000000);
            // Both bounds are scaled by 1,000,000. For example, 2.5 becomes 2,500,000, and the
            // cast truncates toward zero.
            var upperBoundTick = (long)((double)visibleRange.UpperBound * 1000000);
            return new Int64Range(lowerBoundTick, upperBoundTick);
        }

        /// <summary>
        /// Converts to channel point series.
        /// </summary>
        /// <param name="resamplingType">Type of the resampling.</param>
        /// <param name="tickRange">The tick range.</param>
        /// <param name="viewportWidth">Width of the viewport.</param>
        /// <param name="useXIndices">if set to <c>true</c> [use x indices].</param>
        /// <returns>
        /// The <see cref="IChannelPointSeries" />.
        /// </returns>
        public override IChannelPointSeries ToChannelPointSeries(ResamplingType resamplingType,
            Int64Range tickRange, int viewportWidth, bool useXIndices)
        {
            IChannelPointSeries channelPointSeries = null;
            // Returns null when no events are buffered.
            if (!this.resampler.IsEmpty())
            {
                channelPointSeries = this.resampler.ResampleSignal(tickRange, viewportWidth);
            }
            return channelPointSeries;
        }

        /// <summary>
        /// Gets or sets the length of the buffer.
        /// </summary>
        /// <value>
        /// The length of the buffer.
        /// </value>
        public decimal BufferLength
        {
            get
            {
                return this.resampler.BufferLength;
            }

            set
            {
                if (this.resampler.BufferLength != value)
                {
                    this.resampler.BufferLength = value;
                }
            }
        }

        /// <summary>
        /// Gets all buffered event time stamps.
        /// </summary>
        /// <returns>The <see cref="Dictionary{Int32, List{Int64}}"/>.</returns>
        public Dictionary<int, List<long>> GetAllBufferedEventTimeStamps()
        {
            return this.resampler.GetAllBufferedEventTimeStamps();
        }

        /// <summary>
        /// Gets the time stamps of the buffered events of all channels, earliest first (equal time stamps in the order of the layout's channels).
        /// </summary>
        protected override IList<TX> XValues
        {
            // Each access rebuilds and sorts the whole event list.
            get { return this.GetEvents().Select(e => ChangeType<TX>(e.Item1)).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Gets the Y value of each event of <see cref="XValues"/>: an event has no amplitude and stands at 0, as its resample point.
        /// </summary>
        protected override IList<TY> YValues
        {
            get { return this.GetEvents().Select(e => ChangeType<TY>(0)).ToList().AsReadOnly(); }
        }

        public override TY GetYMinAt(int index, TY existingYMin)
        {
            // YValues is rebuilt on every call. The index must be below the event count.
            return Utilities.ComparableUtilities.Min(existingYMin, this.YValues[index]);
        }

        public override TY GetYMaxAt(int index, TY existingYMax)
        {
            return Utilities.ComparableUtilities.Max(existingYMax, this.YValues[index]);
        }

        /// <summary>
        /// Appends an event at <paramref name="x"/> to each channel of the layout that is given a y value (channels in their order).
        /// </summary>
        public override void Append(TX x, params TY[] yValues)
        {
            // Each y becomes a one-element sequence, so each channel that is given a value gets
            // the single time stamp x.
            this.Append(new[] { x }, yValues.Select(y => (IEnumerable<TY>)new[] { y }).ToArray());
        }

        /// <summary>
        /// Appends the events at <paramref name="x"/>: channel c of the layout gets the time stamps of <paramref name="x"/> to which
        /// <paramref name="yValues"/>[c] gives a y value.
        /// </summary>
        public override void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues)
        {
            var ticks = x.Select(v => ChangeType<long>(v)).ToList();
            // Empty input changes nothing and raises no change event.
            if (ticks.Count == 0)
            {
                return;
            }
            var channels = this.ChannelLayout.Channels;
            var timeStamps = new Dictionary<int, List<long>>();
            // Channels beyond yValues, and y sequences beyond the layout's channel count, are
            // ignored.
            for (var c = 0; c < channels.Count && c < yValues.Length; ++c)
            {
                // Channel c gets the first n ticks, where n is the length of yValues[c]. For
                // example, ticks [10, 20, 30] and a y sequence of length 2 give [10, 20].
                timeStamps[channels[c]] = ticks.Take(yValues[c].Count()).ToList();
            }
            this.resampler.AddEventTimeStamps(timeStamps, ticks.Max());
            this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
        }

        /// <summary>
        /// Removes the event at <paramref name="index"/> of <see cref="XValues"/>.
        /// </summary>
        public override void RemoveAt(int index)
        {
            // The index refers to the sorted order of GetEvents, the same order as XValues.
            var removed = this.GetEvents()[index];
            var timeStamps = this.GetAllBufferedEventTimeStamps();
            // List.Remove removes only the first equal time stamp, so one of several duplicates
            // survives.
            timeStamps[removed.Item2].Remove(removed.Item1);
            // The buffer is rebuilt from the remaining events, since events are removed by
            // clearing and re-adding.
            this.resampler.Clear();
            this.resampler.AddEventTimeStamps(timeStamps, removed.Item1);
            this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
        }

        /// <summary>
        /// Creates a series with the same name, layout, buffer length and a copy of the buffered events.
        /// </summary>
        public override IChannelSeries<TX, TY> Clone()
        {
            // Setting ChannelLayout in the initializer creates the clone's resampler before it is
            // used below.
            var clone = new EventDataChannelSeries<TX, TY>
            {
                SeriesName = this.SeriesName,
                ChannelLayout = this.ChannelLayout
            };
            // Set before the events are added, so the clone's resampler already has this buffer
            // length when it receives them.
            clone.BufferLength = this.BufferLength;
            clone.resampler.AddEventTimeStamps(this.GetAllBufferedEventTimeStamps(), this.resampler.XMax);
            return clone;
        }

        /// <summary>
        /// The buffered events as (time stamp, channel), earliest first, equal time stamps in the order of the layout's channels.
        /// </summary>
        private List<Tuple<long, int>> GetEvents()
        {
            var channels = this.ChannelLayout.Channels;
            // Equal time stamps are ordered by the channel's position in the layout.
            return this.GetAllBufferedEventTimeStamps()
                .SelectMany(kvp => kvp.Value.Select(tick => Tuple.Create(tick, kvp.Key)))
                .OrderBy(e => e.Item1)
                .ThenBy(e => channels.IndexOf(e.Item2))
                .ToList();
        }
    }
}
