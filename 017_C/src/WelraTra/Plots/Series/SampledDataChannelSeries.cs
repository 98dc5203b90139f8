namespace WelraTra.Plots.Series
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using WelraTra.Plots.Numerics;
    using WelraTra.Plots.Series.Model;

    /// <summary>
    /// A channel series with sampled data.
    /// </summary>
    /// <typeparam name="TX">The type of the XVaule.</typeparam>
    /// <typeparam name="TY">The type of the YValue.</typeparam>
    /// <typeparam name="TD">The type of the Raw data packet to plot.</typeparam>
    public class SampledDataChannelSeries<TX, TY, TD> : ChannelSeries<TX, TY>, ISampledDataChannelSeries<TX, TY, TD>, IBufferedDataPackageSeries<TD>
        where TX : IComparable
        where TY : IComparable
        where TD : struct, IComparable
    {

        /// <summary>
        /// Created only by the ChannelLayout setter, and only when TD is int. Members that read it
        /// need a non-null layout to have been assigned first.
        /// </summary>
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
                        // Every non-null layout builds a new resampler, so data buffered in the
                        // previous one is no longer reachable. SampleRate and ADCStepFactor are
                        // read here, so set them before the layout. A zero rate becomes 1.
                        this.resampler = new LongRunningTaskResamplerContinuousData(this.ChannelLayout.Channels,
                            ResamplingType.MinMax,
                            this.SampleRate == 0.0m ? 1.0m : this.SampleRate,
                            10.0,
                            20,
                            this.ADCStepFactor);
                        // Re-raises the resampler's own resampling as a series change, so
                        // listeners redraw without new data.
                        this.resampler.SignalResampled += (d, e) => { this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesResampled); };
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
            // One series x unit is 1,000,000 resampler ticks, and the fraction is truncated toward
            // zero: a range of 2.5 to 4.0000015 becomes 2,500,000 to 4,000,001.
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
            // An empty series returns null rather than an empty point series, so callers must
            // check.
            if (!this.resampler.IsEmpty())
            {
                // Reads sampleRate and adcStepFactor at every call, not the values the resampler
                // was built with.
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
                // Does not rebuild the resampler. The new rate reaches it only through
                // ToChannelPointSeries and the next layout assignment, and SamplingPeriod uses it
                // at once.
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
            // Packets of any other TD are not stored, but the change event below is still raised.
            if (typeof(TD) == typeof(int))
            {
                var rawInt = dataPacket as Branelor.DataStream.RawDataPacket<int>;
                resampler.AddDataPackage(rawInt);
            }

            this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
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
                // The as cast gives null when the resampler's list is of another packet type,
                // which the next line turns into an empty list.
                result = resampler.GetAllBufferedDataPackages() as List<Branelor.DataStream.RawDataPacket<TD>>;
            }

            // Never returns null.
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
                // Assigns only on a real change.
                if (this.resampler.BufferLength != value)
                {
                    this.resampler.BufferLength = value;
                }
            }
        }

        /// <summary>
        /// Gets the ticks of the buffered samples, sample after sample.
        /// </summary>
        protected override IList<TX> XValues
        {
            get
            {
                // Built anew on every read. Sample i of a packet sits at From + i × period,
                // truncated to long: with From 1000 and a period of 100, sample 3 is at tick 1300.
                var xValues = new List<TX>();
                foreach (var dataPacket in this.GetAllBufferedDataPackages())
                {
                    // The first channel's chunk sets the count, so all chunks of a packet must
                    // hold the same number of samples.
                    var sampleCount = GetSampleCount(dataPacket);
                    for (var i = 0; i < sampleCount; ++i)
                    {
                        xValues.Add(ChangeType<TX>(dataPacket.From + (long)(i * this.SamplingPeriod)));
                    }
                }
                return xValues.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the Y values of the buffered samples (ADC steps): sample after sample, the values of the channels of its data packet.
        /// </summary>
        protected override IList<TY> YValues
        {
            get
            {
                var yValues = new List<TY>();
                foreach (var dataPacket in this.GetAllBufferedDataPackages())
                {
                    var sampleCount = GetSampleCount(dataPacket);
                    for (var i = 0; i < sampleCount; ++i)
                    {
                        // For each sample, one value per channel is added. Two channels and three
                        // samples give six values, so YValues is channels times longer than
                        // XValues.
                        yValues.AddRange(this.GetYValuesOfSample(dataPacket, i));
                    }
                }
                return yValues.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the smaller of <paramref name="existingYMin"/> and the values of all channels at sample <paramref name="index"/>.
        /// </summary>
        public override TY GetYMinAt(int index, TY existingYMin)
        {
            var yMin = existingYMin;
            // An index past the last sample yields no values, so the existing minimum is returned
            // unchanged.
            foreach (var y in this.GetYValuesAt(index))
            {
                yMin = Utilities.ComparableUtilities.Min(yMin, y);
            }
            return yMin;
        }

        /// <summary>
        /// Gets the larger of <paramref name="existingYMax"/> and the values of all channels at sample <paramref name="index"/>.
        /// </summary>
        public override TY GetYMaxAt(int index, TY existingYMax)
        {
            var yMax = existingYMax;
            foreach (var y in this.GetYValuesAt(index))
            {
                yMax = Utilities.ComparableUtilities.Max(yMax, y);
            }
            return yMax;
        }

        /// <summary>
        /// Appends one sample at tick <paramref name="x"/>: one y value for each channel of the layout, in their order.
        /// </summary>
        public override void Append(TX x, params TY[] yValues)
        {
            var from = ChangeType<long>(x);
            // Each y becomes a one-element array, giving every channel exactly one sample. The
            // packet spans one sampling period.
            this.AddData(new Branelor.DataStream.RawDataPacket<TD>(from, from + (long)this.SamplingPeriod, this.CreateDataChunks(from, yValues.Select(y => new[] { y }).ToArray())));
        }

        /// <summary>
        /// Appends consecutive samples from the first tick of <paramref name="x"/> on: one sequence of y values for each channel of the layout, in their order.
        /// </summary>
        public override void Append(IEnumerable<TX> x, params IEnumerable<TY>[] yValues)
        {
            var ticks = x.Select(v => ChangeType<long>(v)).ToList();
            // Nothing is added and no change event is raised for an empty x.
            if (ticks.Count == 0)
            {
                return;
            }
            // Only the first and last ticks are used. The samples are taken as evenly spaced by
            // SamplingPeriod, and To lies one period past the last tick.
            this.AddData(new Branelor.DataStream.RawDataPacket<TD>(ticks[0], ticks[ticks.Count - 1] + (long)this.SamplingPeriod,
                this.CreateDataChunks(ticks[0], yValues.Select(y => y.ToArray()).ToArray())));
        }

        /// <summary>
        /// Removes the sample at <paramref name="index"/> of all channels: its data packet is split into the samples before and after it.
        /// </summary>
        public override void RemoveAt(int index)
        {
            var dataPackets = this.GetAllBufferedDataPackages();
            var remaining = new List<Branelor.DataStream.RawDataPacket<TD>>();
            foreach (var dataPacket in dataPackets)
            {
                var sampleCount = GetSampleCount(dataPacket);
                // The index counts down across packets. Packets before or after the removed
                // sample, or all packets for an index out of range, are kept whole.
                if (index < 0 || index >= sampleCount)
                {
                    remaining.Add(dataPacket);
                    index -= sampleCount;
                    continue;
                }
                // Removing the first or last sample leaves one part, and a one-sample packet
                // leaves none.
                if (index > 0)
                {
                    remaining.Add(this.GetSamples(dataPacket, 0, index));
                }
                if (index + 1 < sampleCount)
                {
                    remaining.Add(this.GetSamples(dataPacket, index + 1, sampleCount));
                }
                // Marks the sample as removed, so every later packet is kept whole.
                index = -1;
            }

            // The resampler is refilled only after the remaining list is complete. The change
            // event is raised even when nothing was removed.
            this.resampler.Clear();
            foreach (var dataPacket in remaining)
            {
                this.resampler.AddDataPackage(dataPacket as Branelor.DataStream.RawDataPacket<int>);
            }
            this.InvokeChannelSeriesChanged(ChannelSeriesUpdateType.SeriesDataChanged);
        }

        /// <summary>
        /// Creates a series with the same name, layout, sample rate, ADC step factor, buffer length and a copy of the buffered data.
        /// </summary>
        public override IChannelSeries<TX, TY> Clone()
        {
            // Initializer order matters: SampleRate and ADCStepFactor must be set before
            // ChannelLayout, whose setter builds the resampler from them.
            var clone = new SampledDataChannelSeries<TX, TY, TD>
            {
                SampleRate = this.SampleRate,
                ADCStepFactor = this.ADCStepFactor,
                SeriesName = this.SeriesName,
                ChannelLayout = this.ChannelLayout
            };
            // Set after the initializer, because BufferLength needs the resampler that the layout
            // created.
            clone.BufferLength = this.BufferLength;
            foreach (var dataPacket in this.GetAllBufferedDataPackages())
            {
                // Raises one change event per copied packet.
                clone.AddData(dataPacket);
            }
            return clone;
        }

        private double SamplingPeriod
        {
            // A zero rate is replaced by 1 here too, as when the resampler is built.
            get { return CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(this.sampleRate == 0.0m ? 1.0m : this.sampleRate); }
        }

        private static int GetSampleCount(Branelor.DataStream.RawDataPacket<TD> dataPacket)
        {
            // A packet without channels counts as zero samples.
            return dataPacket.Data.Count == 0 ? 0 : dataPacket.Data.Values.First().Data.Length;
        }

        private IEnumerable<TY> GetYValuesOfSample(Branelor.DataStream.RawDataPacket<TD> dataPacket, int sample)
        {
            // Channel order is the packet dictionary's enumeration order.
            return dataPacket.Data.Values.Select(chunk => ChangeType<TY>(chunk.Data[sample]));
        }

        private IEnumerable<TY> GetYValuesAt(int index)
        {
            foreach (var dataPacket in this.GetAllBufferedDataPackages())
            {
                var sampleCount = GetSampleCount(dataPacket);
                // The index runs over all packets' samples in sequence: with packets of 4 and 3
                // samples, index 5 is sample 1 of the second.
                if (index < sampleCount)
                {
                    return this.GetYValuesOfSample(dataPacket, index);
                }
                index -= sampleCount;
            }
            return Enumerable.Empty<TY>();
        }

        private Dictionary<int, Branelor.DataStream.DataChunk<TD>> CreateDataChunks(long from, TY[][] yValuesOfChannels)
        {
            var channels = this.ChannelLayout.Channels;
            var data = new Dictionary<int, Branelor.DataStream.DataChunk<TD>>();
            // Sequences beyond the channel count are ignored, and with fewer sequences the
            // remaining channels get no chunk. Chunks are keyed by channel ID.
            for (var c = 0; c < channels.Count && c < yValuesOfChannels.Length; ++c)
            {
                data[channels[c]] = new Branelor.DataStream.DataChunk<TD>(channels[c], from, false, yValuesOfChannels[c].Select(y => ChangeType<TD>(y)).ToArray());
            }
            return data;
        }

        /// <summary>
        /// The samples <paramref name="first"/> to <paramref name="end"/> (excluded) of <paramref name="dataPacket"/> as a packet of their own.
        /// </summary>
        private Branelor.DataStream.RawDataPacket<TD> GetSamples(Branelor.DataStream.RawDataPacket<TD> dataPacket, int first, int end)
        {
            var data = new Dictionary<int, Branelor.DataStream.DataChunk<TD>>();
            foreach (var chunk in dataPacket.Data)
            {
                // Array.Copy throws when end is below first or past the chunk length.
                var samples = new TD[end - first];
                Array.Copy(chunk.Value.Data, first, samples, 0, end - first);
                data[chunk.Key] = new Branelor.DataStream.DataChunk<TD>(chunk.Value.ID, chunk.Value.TimeStamp, chunk.Value.Last, samples);
            }
            // The part starts first periods after From: with From 1000, a period of 100 and first
            // 3, it starts at 1300. A part reaching the packet's end keeps its original To.
            return new Branelor.DataStream.RawDataPacket<TD>(dataPacket.From + (long)(first * this.SamplingPeriod),
                end == GetSampleCount(dataPacket) ? dataPacket.To : dataPacket.From + (long)(end * this.SamplingPeriod), data);
        }
    }
}
