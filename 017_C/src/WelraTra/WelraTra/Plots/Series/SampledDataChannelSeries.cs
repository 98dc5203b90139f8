namespace WelraTra.Plots.Series
{
    using System;
    using System.Collections.Generic;

    using WelraTra.Plots.Numerics;
    using WelraTra.Plots.Series.Model;

    /// <summary>
    /// A channel series with sampled data.
    /// </summary>
    /// <typeparam name="TX">The type of the XVaule.</typeparam>
    /// <typeparam name="TY">The type of the YValue.</typeparam>
    /// <typeparam name="TD">The type of the Raw data packet to plot.</typeparam>
    public class SampledDataChannelSeries<TX, TY, TD> : ChannelSeries<TX, TY>, ISampledDataChannelSeries<TX, TY, TD>
        where TX : IComparable
        where TY : IComparable
        where TD : struct, IComparable
    {

        private IResamplerContinuousData resampler;

        private decimal sampleRate;

        private decimal adcStepFactor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SampledDataChannelSeries{TX,TY,TD}"/> class.
        /// </summary>
        public SampledDataChannelSeries()
        {
            this.IsSorted = true;
        }

        /// <summary>
        /// Gets or sets the channel layout.
        /// </summary>
        /// <value>
        /// The type of the channel layout.
        /// </value>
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
                    //int: ADC steparray
                    if (typeof(TD) == typeof(int))
                    {
                        this.resampler = new LongRunningTaskResamplerContinuousData(this.ChannelLayout.Channels,
                            ResamplingType.MinMax,
                            this.SampleRate == 0.0m ? 1.0m : this.SampleRate,
                            10.0,
                            20,
                            this.ADCStepFactor);
                        this.resampler.SignalResampled += (d, e) => { this.OnChannelSeriesChanged(ChannelSeriesUpdateType.SeriesResampled); };
                    }
                }
            }
        }

        /// <summary>
        /// Gets the type of the channel series.
        /// </summary>
        /// <value>
        /// The type of the channel series.
        /// </value>
        public override ChannelSeriesType ChannelSeriesType => ChannelSeriesType.SampledData;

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
                channelPointSeries = this.resampler.ResampleSignal(tickRange, resamplingType, this.sampleRate, viewportWidth, this.adcStepFactor);
            }
            return channelPointSeries;
        }

        /// <summary>
        /// Gets the add DACQ setting.
        /// This setting will be saved within the filter source node stream settings.
        /// </summary>
        /// <value>The add DACQ setting.</value>
        public NorneMex.Core.Streams.SampledDataSettings AddDacqSetting { get; private set; }

        /// <summary>
        /// Gets or sets the sample rate of data for preview!
        /// </summary>
        /// <value>
        /// The sample rate.
        /// </value>
        public decimal SampleRate
        {
            get
            {
                return this.sampleRate;
            }

            set
            {
                this.sampleRate = value;
            }
        }

        /// <summary>
        /// Gets or sets the adc step factor!
        /// Number of peaking steps for calculation maximum and minimum!
        /// </summary>
        /// <value>
        /// The ADC step factor.
        /// </value>
        public decimal ADCStepFactor
        {
            get
            {
                return this.adcStepFactor;
            }

            set
            {
                this.adcStepFactor = value;
            }
        }

        /// <summary>
        /// Adds the data.
        /// </summary>
        /// <param name="dataPacket">The data packet.</param>
        public void AddData(Branelor.DataStream.RawDataPacket<TD> dataPacket)
        {
            if (typeof(TD) == typeof(int))
            {
                var rawInt = dataPacket as Branelor.DataStream.RawDataPacket<int>;
                resampler.AddDataPackage(rawInt);
            }

            this.OnChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
        }

        /// <summary>
        /// Gets all buffered data packages.
        /// </summary>
        /// <returns>
        /// The <see cref="List{RawDataPacket}" />.
        /// </returns>
        public List<Branelor.DataStream.RawDataPacket<TD>> GetAllBufferedDataPackages()
        {
            List<Branelor.DataStream.RawDataPacket<TD>> result = null;
            if (typeof(TD) == typeof(int))
            {
                result = resampler.GetAllBufferedDataPackages() as List<Branelor.DataStream.RawDataPacket<TD>>;
            }

            return result ?? new List<Branelor.DataStream.RawDataPacket<TD>>();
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
    }
}
