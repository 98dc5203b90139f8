/*
 * Buffers incoming multi-channel raw data packets and turns each channel into min/max points, one
 * point per group of resamplingRatio samples, for plotting a tick range. AddDataPackage queues a
 * packet. On a background task it then drops packets older than the buffer length and resamples
 * the new packet into per-channel point queues. ResampleSignal rechecks the sampling period, ratio
 * and type. On a change it raises the dirty flag and rebuilds all points from the buffered packets
 * in the background, and extraction returns empty series until that finishes. The packet queue,
 * point queues and buckets are shared state, guarded by syncRoot.
 */
namespace WelraTra.Plots.Numerics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Helper.Extensions;

    using C5;

    using Branelor.DataStream;
    using CaldaNor;

    using Series;

    internal class ConcurrentResamplerContinuousData : IResamplerContinuousData
    {
        /// <summary>
        /// Guards the packet queue, the resampled queues and the buckets, which the caller's thread
        /// and background tasks both touch.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// 0 when resampled data is current, 1 while a full rebuild runs. It is set with
        /// Interlocked.CompareExchange and cleared with Interlocked.Exchange inside the rebuild
        /// task.
        /// </summary>
        private int dirty;

        /// <summary>
        /// Per-channel running min, max and sample count. It persists between calls to Resample, so
        /// one group of samples can span two packets.
        /// </summary>
        private Dictionary<int, Bucket> buckets;

        private IQueue<RawDataPacket<int>> dataPackageQueue;

        private Dictionary<int, IQueue<ResamplePoint>> resampledChannels;

        private ResamplingType resamplingType;

        /// <summary>
        /// Number of raw samples folded into one ResamplePoint; every assignment keeps it at 1 or
        /// more.
        /// </summary>
        private int resamplingRatio;

        private double samplingPeriod;

        private double microUnitsPerADStep;

        /// <summary>
        /// Window length in microseconds, used both for packet retention and for trimming resampled
        /// points.
        /// </summary>
        private long bufferLengthInMicroSecs;

        public readonly decimal BufferLengthRatio = 1.0m;

        public long XMin
        {
            get
            {
                lock (this.syncRoot)
                {
                    if (this.dataPackageQueue.Count == 0)
                    {
                        return 0;
                    }

                    // Index 0 of the circular queue is the oldest packet, so its From starts the
                    // buffered span.
                    return this.dataPackageQueue[0].From;
                }
            }
        }

        public long XMax
        {
            get
            {
                lock (this.syncRoot)
                {
                    var count = this.dataPackageQueue.Count;
                    if (count == 0)
                    {
                        return 0;
                    }

                    // The last index holds the newest packet, so its To ends the buffered span.
                    return this.dataPackageQueue[count - 1].To;
                }
            }
        }

        public decimal BufferLength
        {
            get { return (decimal)this.bufferLengthInMicroSecs / 1000000; }

            // Converts seconds to microseconds, scaled by BufferLengthRatio. For example, 1.0
            // becomes 1,000,000, and the getter turns that back into 1.0.
            set { this.bufferLengthInMicroSecs = (long)(value * this.BufferLengthRatio * 1000000); }
        }

        public event EventHandler SignalResampled;

        public ConcurrentResamplerContinuousData(
            List<int> channelIds,
            ResamplingType resamplingType,
            decimal samplingRate,
            double channelViewportWidth,
            int memorySizeDataPackets,
            long microUnitsPerADStep = 1)
        {
            this.buckets = new Dictionary<int, Bucket>();
            this.dataPackageQueue = new CircularQueue<RawDataPacket<int>>();
            this.resampledChannels = new Dictionary<int, IQueue<ResamplePoint>>();
            foreach (var channel in channelIds)
            {
                this.buckets[channel] = new Bucket();
                this.resampledChannels[channel] = new CircularQueue<ResamplePoint>(memorySizeDataPackets);
            }

            this.resamplingType = resamplingType;
            // A width of 0.5 gives ratio 1, and a width of 3.2 gives 4.
            this.resamplingRatio = channelViewportWidth < 1.0d ? 1 : (int)Math.Ceiling(channelViewportWidth);
            this.samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate);

            this.microUnitsPerADStep = microUnitsPerADStep;

            this.BufferLength = 1.0m;
            this.dirty = 0;
        }

        /// <summary>
        /// Builds fresh empty queues, one per channel id, for the rebuild, so the live dictionary
        /// stays readable until the swap.
        /// </summary>
        private Dictionary<int, IQueue<ResamplePoint>> SetupResampledChannels(List<int> channelIds, int capacity)
        {
            var res = new Dictionary<int, IQueue<ResamplePoint>>();
            foreach (var channelId in channelIds)
            {
                res[channelId] = new CircularQueue<ResamplePoint>(capacity);
            }

            return res;
        }

        /// <summary>
        /// Returns false when the sampling period or the resampling ratio differs from the stored
        /// value, and stores the new values. A second call with the same input therefore returns
        /// true.
        /// </summary>
        private bool VerifySamplingParameters(Int64Range tickRange, decimal samplingRate, double channelViewportWidth)
        {
            var maxVersatz = 0.01;

            var res = true;

            var samplingPeriodMicroS = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate);

            // Period differences of up to 0.01 microseconds count as equal.
            if (Math.Abs(this.samplingPeriod - samplingPeriodMicroS) > maxVersatz)
            {
                res = false;
                this.samplingPeriod = samplingPeriodMicroS;
            }

            // Samples in the range divided by pixel width. Ticks 0..999,999 span 1,000,000 µs,
            // which is 1 s; at 1000 Hz that is 1000 samples, and over a width of 500 the result is
            // 2.0, so the ratio is 2.
            var newResamplingRatio = (double)(tickRange.UpperBound - tickRange.LowerBound + 1) / 1000000 * (double)samplingRate / channelViewportWidth;
            var v = newResamplingRatio < 1.0d ? 1 : (int)Math.Ceiling(newResamplingRatio);
            if (this.resamplingRatio == v)
            {
                return res;
            }

            res = false;

            this.resamplingRatio = v;

            return res;
        }

        /// <summary>
        /// Clears all data packages from the queue
        /// </summary>
        public void Clear()
        {
            lock (this.syncRoot)
            {
                this.dataPackageQueue.Clear();
                // Buckets are not touched here, so a partly filled group keeps its count and
                // extremes.
                foreach (var resampled in this.resampledChannels)
                {
                    resampled.Value.Clear();
                }
            }
        }

        /// <summary>
        /// Is there any data in the queue
        /// </summary>
        /// <returns>true if there is nothing; else false</returns>
        public bool IsEmpty()
        {
            lock (this.syncRoot)
            {
                return this.dataPackageQueue.IsEmpty;
            }
        }

        public int Count()
        {
            lock (this.syncRoot)
            {
                var packageCount = this.dataPackageQueue.Count;
                if (packageCount == 0)
                {
                    return 0;
                }

                // Multiplies the package count by the sample count of the first channel in the
                // oldest package. For example, 10 packages of 100 samples give 1000; this matches
                // the real total only while all packages are the same size.
                return packageCount * this.dataPackageQueue[0].Data.First().Value.Data.Count();
            }
        }

        public void AddDataPackage(RawDataPacket<int> dataPackage)
        {
            lock (this.syncRoot)
            {
                this.dataPackageQueue.Enqueue(dataPackage);
            }

            // While a rebuild runs, the packet is only queued and is not resampled here.
            if (this.dirty != 0)
            {
                return;
            }

            var f = dataPackage.From;
            Task.Run(() =>
                {
                    lock (this.syncRoot)
                    {
                        // Keep package containing earliest tick that satisfies buffer length,
                        // drop all packages with ticks older than that.
                        var cutoff = f - this.bufferLengthInMicroSecs;

                        // Old packets are dropped only if no rebuild has started since the check
                        // above; the new packet is resampled either way.
                        if (this.dirty == 0)
                        {
                            this.ApplyDataPackage(cutoff);
                        }

                        // Resamples only the new packet, continuing from each channel's bucket
                        // state.
                        this.ResampleIncommingDataPackages(dataPackage);
                    }
                });
        }

        public List<RawDataPacket<int>> GetAllBufferedDataPackages()
        {
            var res = new List<RawDataPacket<int>>();
            lock (this.syncRoot)
            {
                // Copies the packet references under the lock, so the returned list is not changed
                // by later enqueues or dequeues.
                this.dataPackageQueue.ForEach(res.Add);
            }

            return res;
        }

        private void ApplyDataPackage(long cutoff)
        {
            this.RemoveOldData(cutoff);
        }

        private void ResampleIncommingDataPackages(RawDataPacket<int> dataPackage)
        {
            foreach (var channelId in dataPackage.Data.Keys)
            {
                if (!this.resampledChannels.ContainsKey(channelId))
                {
                    continue;
                }

                this.Resample(dataPackage.Data[channelId].Data, this.resampledChannels[channelId], dataPackage.From, this.buckets[channelId]);
            }
        }

        private void Resample(int[] samples, IQueue<ResamplePoint> resampledChannel, long from, Bucket bucket)
        {
            // Each sample updates the channel's running extremes, and a point is emitted when the
            // count reaches resamplingRatio.
            for (var i = 0; i < samples.Count(); ++i)
            {
                var v = samples[i];
                bucket.Minimum = bucket.Minimum < v ? bucket.Minimum : v;
                bucket.Maximum = bucket.Maximum > v ? bucket.Maximum : v;
                if (++bucket.CurrentBucketCount != this.resamplingRatio)
                {
                    continue;
                }

                // add yValue to display buffer
                var r = new ResamplePoint
                {
                    tick = from + (long)(i * this.samplingPeriod),
                    yMin = bucket.Minimum * this.microUnitsPerADStep,
                    yMax = bucket.Maximum * this.microUnitsPerADStep
                };
                // With from 5000, a period of 1000 µs and ratio 4, a fresh bucket closes at i=3,
                // so the point gets tick 8000, the time of the sample that completes the group.
                resampledChannel.Enqueue(r);
                // At most one old point is removed per new point, and only when the oldest lies
                // more than the buffer length before the new one.
                if (resampledChannel[0].tick < r.tick - this.bufferLengthInMicroSecs)
                {
                    resampledChannel.Dequeue();
                }

                // Reset buckets
                bucket.ClearValue();
            }
        }

        /// <summary>
        /// Resamples the signal.
        /// Dequeue all packages whose last tick is not after the lower bound of the tick range.
        /// Compute min and max of the raw input using val = raw ADC values (micro volt = micro volt per AD * AD) 
        /// </summary>
        public IChannelPointSeries ResampleSignal(Int64Range tickRange, ResamplingType resamplingType, decimal samplingRate, double channelViewportWidth, decimal adcStepFactor = 1.0m)
        {
            // Floors the width, so 3.7 gives 3; this floored value is also what
            // VerifySamplingParameters receives.
            var valuesPerPixel = (int)Math.Floor(channelViewportWidth);

            // The new factor applies only to points made from now on; points already in the queues
            // keep their scaling.
            this.microUnitsPerADStep = (double)adcStepFactor;

            // Capacity reset needed?
            if (!this.VerifySamplingParameters(tickRange, samplingRate, valuesPerPixel)
                || this.resamplingType != resamplingType)
            {
                this.resamplingType = resamplingType;
                // Only the caller that flips dirty from 0 to 1 starts a rebuild, so calls made
                // while a rebuild runs start none.
                if (Interlocked.CompareExchange(ref this.dirty, 1, 0) == 0)
                {
                    var awaiter = this.GenerateReSampledChannelDataAsync(tickRange).GetAwaiter();
                    // When the task finishes, its result is assigned once more; the task itself
                    // has already swapped it in under the lock.
                    awaiter.OnCompleted(() => this.resampledChannels = awaiter.GetResult());
                }
            }
            else if (this.dirty == 0)
            {
                lock (this.syncRoot)
                {
                    // Drops packets that end at or before the range start and keeps the one that
                    // straddles it.
                    this.RemoveOldData(tickRange.LowerBound);
                }
            }

            return this.ExtractResampledData(tickRange, valuesPerPixel);
        }

        /// <summary>
        /// Gets the resampled data in the desired format
        /// </summary>
        private ChannelPointSeries ExtractResampledData(
            Int64Range tickRange,
            int valuesPerPixel)
        {
            var res = new ChannelPointSeries(new List<int>(this.buckets.Keys), valuesPerPixel);

            // dirty is read once without the lock. A value of 1 means a rebuild is running, so an
            // empty series carrying all channel ids is returned.
            var currentDirty = this.dirty;
            const int dirty = 1;
            if (currentDirty == dirty)
            {
                return res;
            }

            lock (this.syncRoot)
            {
                // aggregate resampled data from multiple dataPackages
                foreach (var resampled in this.resampledChannels)
                {
                    // Points before the range start are removed from the queue for good, not just
                    // skipped.
                    while (resampled.Value.Count > 0
                           && resampled.Value[0].Tick < tickRange.LowerBound)
                    {
                        resampled.Value.Dequeue();
                    }

                    for (var i = 0; i < resampled.Value.Count; ++i)
                    {
                        var point = resampled.Value[i];
                        // Points are queued in tick order, so the first one past the upper bound
                        // ends the scan.
                        if (point.Tick > tickRange.UpperBound)
                        {
                            break;
                        }

                        res.AddPointToChannel(resampled.Key, point);
                    }
                }
            }

            return res;
        }

        private Task<Dictionary<int, IQueue<ResamplePoint>>> GenerateReSampledChannelDataAsync(Int64Range tickRange)
        {
            return Task.Run(
                () =>
                    {
                        // Capacity for the new queues is the current point count of the first
                        // channel's queue.
                        var channeIds = this.resampledChannels.Keys.ToList();
                        var keyValuePair = this.resampledChannels.First();

                        var newResampledChannels = this.SetupResampledChannels(channeIds, keyValuePair.Value.Count);

                        lock (this.syncRoot)
                        {
                            if (this.dataPackageQueue.Count > 0)
                            {
                                // Channels are taken from the oldest packet, and ids that have no
                                // resampled queue are skipped.
                                foreach (var first in this.dataPackageQueue[0].Data)
                                {
                                    var id = first.Key;
                                    if (newResampledChannels.ContainsKey(id) == false)
                                    {
                                        continue;
                                    }

                                    // Each channel starts from an empty bucket and then folds in
                                    // every buffered packet, oldest first.
                                    this.buckets[id].ClearValue();
                                    for (var i = 0; i < this.dataPackageQueue.Count && i < this.dataPackageQueue.Count; ++i)
                                    {
                                        var dataPackage = this.dataPackageQueue[i];
                                        this.Resample(dataPackage.Data[id].Data, newResampledChannels[id], dataPackage.From, this.buckets[first.Key]);
                                    }
                                }
                            }

                            // The swap and the flag reset both happen under the lock, so locked
                            // readers see either the old data or the complete new data.
                            this.resampledChannels = newResampledChannels;
                            Interlocked.Exchange(ref this.dirty, 0);
                        }

                        return newResampledChannels;
                    });
        }

        private void RemoveOldData(long tick)
        {
            // A negative tick, such as a cutoff before the first data, removes nothing.
            if (tick < 0)
            {
                return;
            }

            // Only whole packets are dropped, so a packet whose To lies after tick stays.
            while (this.dataPackageQueue.Count > 0 && this.dataPackageQueue[0].To <= tick)
            {
                var package = this.dataPackageQueue.Dequeue();
            }
        }

        protected void OnSignalResampled()
        {
            // Raises SignalResampled with empty EventArgs, and the null check skips this when
            // nobody has subscribed.
            this.SignalResampled?.Invoke(this, new EventArgs());
        }
    }
}
