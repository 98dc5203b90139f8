namespace WelraTra.Plots.Series.Model
{
    using System;
    using System.Collections.Generic;

    using WelraTra.Plots.Numerics;
    using WelraTra.Plots.Numerics.Resampler;

    /// <summary>
    /// A channel series with event data.
    /// </summary>
    /// <typeparam name="TX">The type of the XVaule.</typeparam>
    /// <typeparam name="TY">The type of the YValue.</typeparam>
    public class EventDataChannelSeries<TX, TY> : ChannelSeries<TX, TY>, IEventDataChannelSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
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
    }
}
