/*
 * Buffers incoming raw data packets and condenses each channel into min/max points on a background
 * worker, so that a viewport can be drawn from a bounded history. Producers call AddDataPackage,
 * which queues a packet, advances the end index of unprocessed packets and signals the worker. The
 * worker takes the pending range under syncRoot, drops packets older than the buffer length, and
 * then folds samples into per-channel buckets outside the lock. ResampleSignal detects a change in
 * rate, pixel density or resampling type, bumps the dirty counter and makes the worker rebuild
 * every channel from the whole queue. CreateChannelPointSeries returns points only when no rebuild
 * is pending.
 */
using C5;
using WelraTra.Helper;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Series;
using Branelor.DataStream;
using CaldaNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace WelraTra.Plots.Numerics
{
    internal class LongRunningTaskResamplerContinuousData
        : IResamplerContinuousData
    {
        #region private members
        /// <summary>
        /// Guards the packet queue, the start/end indices, dirty and the resampled point queues,
        /// which are shared by the worker and callers.
        /// </summary>
        private readonly object syncRoot = new object();
        private Task resamplingTask;
        private System.Threading.AutoResetEvent startResampling;
        /// <summary>
        /// Queue indices [resampleStartDataPackage, resampleEndDataPackage) mark packets received
        /// but not yet folded into buckets.
        /// </summary>
        private int resampleStartDataPackage;
        private int resampleEndDataPackage;

        /// <summary>
        /// Number of pending full rebuilds. While above zero, resampledChannels is not read for
        /// output.
        /// </summary>
        private int dirty;
        /// <summary>
        /// Per-channel running min/max and sample count. Buckets carry over between packets, so one
        /// output point may span two packets.
        /// </summary>
        private Dictionary<int, Bucket> buckets;
        private IQueue<RawDataPacket<int>> dataPackageQueue;
        private Dictionary<int, IQueue<ResamplePoint>> resampledChannels;

        private ResamplingType resamplingType;
        private int resamplingRatio;
        private double samplingPeriod;
        private double microUnitsPerADStep;

        private long bufferLengthInMicroSecs;
        #endregion

        #region ICR Members
        /// <summary>
        /// Start tick of the oldest buffered packet, or 0 when the queue is empty.
        /// </summary>
        public long XMin
        {
            get
            {
                lock (syncRoot)
                {
                    if (dataPackageQueue.Count == 0)
                        return 0;
                    return dataPackageQueue[0].From;
                }
            }
        }
        /// <summary>
        /// End tick of the newest buffered packet, or 0 when empty.
        /// </summary>
        public long XMax
        {
            get
            {
                lock (syncRoot)
                {
                    int count = dataPackageQueue.Count;
                    if (count == 0)
                        return 0;
                    return dataPackageQueue[count - 1].To;
                }
            }
        }

        public readonly decimal BufferLengthRatio = 1.0M;

        /// <summary>
        /// Exposed in seconds and stored in microseconds, e.g. setting 1.5 stores 1,500,000.
        /// </summary>
        public decimal BufferLength
        {
            get
            {
                return bufferLengthInMicroSecs / 1000000.0M;
            }
            set
            {
                bufferLengthInMicroSecs = (long)(value * BufferLengthRatio * 1000000M);
            }
        }
        #endregion

        public LongRunningTaskResamplerContinuousData(List<int> channelIds,
                                                      ResamplingType resamplingType,
                                                      decimal samplingRate,
                                                      double averagedNumOfSamplesPerPixel,
                                                      int bufferSize,
                                                      decimal adcStepFactor = 1.0M)
        {
            buckets = new Dictionary<int, Bucket>();
            dataPackageQueue = new CircularQueue<RawDataPacket<int>>();
            resampledChannels = new Dictionary<int, IQueue<ResamplePoint>>();
            foreach (var channelId in channelIds)
            {
                buckets[channelId] = new Bucket();
                resampledChannels[channelId] = new CircularQueue<ResamplePoint>(bufferSize);
            }

            this.resamplingType = resamplingType;
            // Samples per output point, rounded up and at least 1, e.g. 2.3 gives 3.
            resamplingRatio = (averagedNumOfSamplesPerPixel < 1.0) ? 1 : (int)Math.Ceiling(averagedNumOfSamplesPerPixel);
            samplingPeriod = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate);
            this.microUnitsPerADStep = (double)adcStepFactor;

            BufferLength = 1.0M;
            resampleStartDataPackage = 0;
            resampleEndDataPackage = 0;
            dirty = 0;

            startResampling = new System.Threading.AutoResetEvent(false);
            // The worker runs for the instance's lifetime and blocks on startResampling between
            // passes.
            resamplingTask = Task.Factory.StartNew(() => LongRunningTaskResampler(this), TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Each wake does one pass. Several Set calls made before the wake collapse into a single
        /// pass, because the event is auto-reset.
        /// </summary>
        private static void LongRunningTaskResampler(LongRunningTaskResamplerContinuousData instance)
        {
            var DataPackageList = new List<RawDataPacket<int>>();
            Dictionary<int, IQueue<ResamplePoint>> newResampledChannels;
            double samplingPeriod;
            int resamplingRatio;
            double bufferLengthInMicroSecs;
            double microUnitsPerADStep;

            while (instance.startResampling.WaitOne())
            {
                bool resampling = false;
                lock (instance.syncRoot)
                {
                    DataPackageList.Clear();
                    // A pending rebuild resamples into fresh channel queues so that the published
                    // ones stay intact until the rebuild completes.
                    if (instance.dirty > 0)
                    {
                        resampling = true;
                        newResampledChannels = instance.CreateResampledChannels(instance.buckets.Keys.ToList());
                        instance.resampledChannels = null;
                        foreach (var bucket in instance.buckets)
                            bucket.Value.Clear();
                    }
                    else
                        newResampledChannels = instance.resampledChannels;

                    // The newest packet that is already counted in the range sets the right edge
                    // of the buffer window.
                    int lastDataPackageIndex = (instance.resampleEndDataPackage - 1) < 0 ? 0 : instance.resampleEndDataPackage - 1;
                    long tickOfLastDataPackage = instance.dataPackageQueue.Count > 0 ? instance.dataPackageQueue[lastDataPackageIndex].To : 0;
                    
                    // E.g. the last packet ends at 3,500,000 µs with a 1,000,000 µs buffer, so
                    // packets starting before 2,500,000 are dequeued and the indices shift down by
                    // that count.
                    long bufferStartTick = tickOfLastDataPackage - instance.bufferLengthInMicroSecs;
                    int numberOfDataPackageToBeRemove = instance.GetNumberOfDataPackageToBeRemove(bufferStartTick);
                    // More packets were removed than had been processed, so unprocessed data was
                    // lost. Processing restarts at the queue head, and buckets are emptied so
                    // partial buckets are not merged across the gap.
                    if (instance.resampleStartDataPackage - numberOfDataPackageToBeRemove < 0)
                    {
                        instance.resampleStartDataPackage = 0;
                        foreach (var bucket in instance.buckets)
                            bucket.Value.Clear();
                    }
                    else
                        instance.resampleStartDataPackage -= numberOfDataPackageToBeRemove;
                    instance.resampleEndDataPackage = (instance.resampleEndDataPackage - numberOfDataPackageToBeRemove) < 0 ? 0 : (instance.resampleEndDataPackage - numberOfDataPackageToBeRemove);
                    // Packets are copied out under the lock so the resampling below can run
                    // without holding it.
                    for (int i = instance.resampleStartDataPackage; i < instance.resampleEndDataPackage; i++)
                        DataPackageList.Add(instance.dataPackageQueue[i]);
                    // Everything up to the end index now counts as handled, so the next pass only
                    // takes newly added packets.
                    instance.resampleStartDataPackage = instance.resampleEndDataPackage;

                    // Parameters are snapshotted so that a concurrent ResampleSignal cannot change
                    // them halfway through this pass.
                    samplingPeriod = instance.samplingPeriod;
                    resamplingRatio = instance.resamplingRatio;
                    bufferLengthInMicroSecs = instance.bufferLengthInMicroSecs;
                    microUnitsPerADStep = instance.microUnitsPerADStep;
                }

                foreach (var dataPackage in DataPackageList)
                {
                    if (DataPackageList.Count > 0)
                    {
                        // The channel set comes from the first packet of the batch, and channels
                        // without a resampled queue are skipped.
                        foreach (int channel in DataPackageList[0].Data.Keys)
                        {
                            if (!newResampledChannels.ContainsKey(channel))
                                continue;


                            ResampleData(dataPackage.Data[channel].Data,
                                         newResampledChannels[channel],
                                         dataPackage.From,
                                         instance.buckets[channel],
                                         samplingPeriod,
                                         resamplingRatio,
                                         bufferLengthInMicroSecs,
                                         microUnitsPerADStep,
                                         instance.syncRoot);

                        }
                    }
                }

                // Incremental passes wrote straight into the published queues, so there is nothing
                // to swap.
                if (resampling == false)
                    continue;

                lock (instance.syncRoot)
                {
                    // Another parameter change came in during this rebuild. The result is
                    // discarded and the whole queue is resampled again on the next wake.
                    if (instance.dirty > 1)
                    {
                        instance.dirty--;
                        instance.resampleStartDataPackage = 0;
                        instance.resampleEndDataPackage = instance.dataPackageQueue.Count;
                        instance.startResampling.Set();
                        continue;
                    }
                    else if (instance.dirty == 1)
                    {
                        // The rebuilt queues are published and the UI is notified through
                        // UIAction, so subscribers run on the UI thread.
                        instance.resampledChannels = newResampledChannels;
                        instance.dirty = 0;
                        resampling = false;
                        UIAction.BeginInvoke(instance.OnSignalResampledUI);
                    }
                }
            }
        }

        /// <summary>
        /// Resets each listed channel's bucket and returns empty point queues created with the
        /// given capacity argument, 8 by default.
        /// </summary>
        private Dictionary<int, IQueue<ResamplePoint>> CreateResampledChannels(List<int> channelIds, int size = 8)
        {
            var newResampledChannels = new Dictionary<int, IQueue<ResamplePoint>>();
            foreach (var channelId in channelIds)
            {
                this.buckets[channelId].Clear();
                newResampledChannels[channelId] = new CircularQueue<ResamplePoint>(size);
            }

            return newResampledChannels;
        }

        #region IClearable

        private void ClearResampledChannels()
        {
            foreach (var resampledChannel in resampledChannels.Keys)
            {
                buckets[resampledChannel].Clear();
                resampledChannels[resampledChannel].Clear();
            }
        }

        #endregion

        #region IResamplerContinuousData

        /// <summary>
        /// Returns true only if the sampling period differs by at most 0.01 µs and the resampling
        /// ratio is the same. Otherwise it stores the new values and returns false.
        /// </summary>
        private bool CheckParameters(Int64Range tickRange, decimal samplingRate, double dividedNumOfSamplesPerPixel)
        {
            var isFrequencyChanged = true;
            var newSamplingPeriodInMicroSeconds = CaldaNor.Convert.GetSamplingPeriodInMicroSeconds(samplingRate);
            if (Math.Abs(samplingPeriod - newSamplingPeriodInMicroSeconds) > 0.01)
            {
                isFrequencyChanged = false;
                samplingPeriod = newSamplingPeriodInMicroSeconds;
            }

            // E.g. ticks 0..9,999,999 span 10 s. At 1000 Hz that is 10,000 samples, and over 800
            // pixels that is 12.5 samples per pixel, giving a ratio of 13.
            var samplesPerPixel = ((tickRange.UpperBound - tickRange.LowerBound + 1) / 1000000.0 * (double)samplingRate) / dividedNumOfSamplesPerPixel;
            var newResamplingRatio = (samplesPerPixel < 1) ? 1 : (int)Math.Ceiling(samplesPerPixel);
            if (resamplingRatio != newResamplingRatio)
            {
                isFrequencyChanged = false;
                resamplingRatio = newResamplingRatio;
            }

            return isFrequencyChanged;
        }

        public bool IsEmpty()
        {
            lock (syncRoot)
            {
                return dataPackageQueue.IsEmpty;
            }
        }

        /// <summary>
        /// Counts samples as if every packet held as many samples as the first packet's first
        /// channel.
        /// </summary>
        public int Count()
        {
            lock (syncRoot)
            {
                int count = dataPackageQueue.Count;
                if (count == 0)
                    return 0;
                return count * dataPackageQueue[0].Data.First().Value.Data.Count();
            }
        }

        /// <summary>
        /// Resets all buffered data and indices. Point queues are recreated if a rebuild left them
        /// null, so later reads find a dictionary.
        /// </summary>
        public void Clear()
        {
            lock (syncRoot)
            {
                resampleStartDataPackage = 0;
                resampleEndDataPackage = 0;
                dirty = 0;

                dataPackageQueue.Clear();
                foreach (var bucket in buckets)
                {
                    bucket.Value.Clear();
                }
                if (resampledChannels == null)
                    resampledChannels = CreateResampledChannels(buckets.Keys.ToList());
                else
                    foreach (var channel in resampledChannels)
                        channel.Value.Clear();
            }
        }

        public event EventHandler SignalResampled;
        protected void OnSignalResampledUI()
        {
            // The handler is copied before the null check, so an unsubscribe in between cannot
            // make the invoke fail.
            var handler = SignalResampled;
            if (handler != null)
                handler(this, new EventArgs());
        }

        public void AddDataPackage(RawDataPacket<int> dataPackage)
        {
            lock (syncRoot)
            {
                // The end index grows with each packet, and the worker consumes the range from the
                // start index up to it.
                dataPackageQueue.Enqueue(dataPackage);
                resampleEndDataPackage++;
            }

            // The worker is signalled after the lock is released, so it can take the lock at once.
            startResampling.Set();
        }

        /// <summary>
        /// Returns a snapshot copy so that callers can enumerate without holding syncRoot.
        /// </summary>
        public List<RawDataPacket<int>> GetAllBufferedDataPackages()
        {
            var list = new List<RawDataPacket<int>>();
            lock (syncRoot)
            {
                dataPackageQueue.ForEach(x => list.Add(x));
            }

            return list;
        }

        /// <summary>
        /// Folds the samples into the bucket and emits one min/max point each time resamplingRatio
        /// samples have been gathered.
        /// </summary>
        private static void ResampleData(int[] data,
                                         IQueue<ResamplePoint> resampledChannel,
                                         long dataPackageFrom,
                                         Bucket bucket,
                                         double samplingPeriod,
                                         int resamplingRatio,
                                         double bufferLengthInMicroSecs,
                                         double microUnitsPerADStep,
                                         object syncRoot)
        {
            for (int i = 0; i < data.Count(); i++)
            {
                var d = data[i];
                if (bucket.Minimum > d) bucket.Minimum = d;
                if (bucket.Maximum < d) bucket.Maximum = d;

                // The count persists across calls, so a bucket started in one packet can finish in
                // the next.
                if (++bucket.CurrentBucketCount < resamplingRatio)
                    continue;

                ResamplePoint resampledSignalValue;
                // The tick of the sample that closes the bucket, e.g. From + 3 × 1000 µs for index
                // 3 at a 1000 µs period.
                resampledSignalValue.tick = dataPackageFrom + (long)(i * samplingPeriod);
                // Raw ADC values are scaled by microUnitsPerADStep to produce output units.
                resampledSignalValue.yMin = bucket.Minimum * microUnitsPerADStep;
                resampledSignalValue.yMax = bucket.Maximum * microUnitsPerADStep;
                lock (syncRoot)
                {
                    resampledChannel.Enqueue(resampledSignalValue);
                    // After each enqueue, at most one point older than the buffer length is
                    // dropped from the head.
                    if (resampledChannel[0].tick < resampledSignalValue.tick - bufferLengthInMicroSecs)
                        resampledChannel.Dequeue();
                }
                bucket.Clear();
            }
        }

        /// <summary>
        /// Dequeues head packets whose start tick lies before the given tick and returns how many
        /// were dropped. A negative tick, meaning the buffer is not yet full, removes nothing.
        /// </summary>
        private int GetNumberOfDataPackageToBeRemove(long tickToBeRemove)
        {
            #region handling exception

            if (tickToBeRemove < 0)
            {
                return 0;
            }

            #endregion

            int numberOfDataPackageToBeRemove = 0;

            while (dataPackageQueue.Count > 0 && dataPackageQueue[0].From < tickToBeRemove)
            {
                dataPackageQueue.Dequeue();
                numberOfDataPackageToBeRemove++;
            }

            return numberOfDataPackageToBeRemove;
        }

        public IChannelPointSeries ResampleSignal(Int64Range tickRange,
                                                  ResamplingType resamplingType,
                                                  decimal samplingRate,
                                                  double channelViewportWidth,
                                                  decimal adcStepFactor = 1.0M)
        {
            // The pixel width is floored and serves both as the divisor for the ratio and as the
            // series size.
            var channelViewportWidthAsInt = (int)Math.Floor(channelViewportWidth);
            this.microUnitsPerADStep = (double)adcStepFactor;
            var parametersUnchanged = CheckParameters(tickRange, samplingRate, channelViewportWidthAsInt);
            // Any change schedules a full rebuild from the start of the queue. Each such call adds
            // one to dirty, and the worker works through them.
            if (!parametersUnchanged || this.resamplingType != resamplingType)
            {
                lock (syncRoot)
                {
                    resampleStartDataPackage = 0;
                    resampleEndDataPackage = dataPackageQueue.Count;
                    this.resamplingType = resamplingType;
                    dirty++;
                    startResampling.Set();
                }
            }

            // The returned series can be empty while a rebuild is still pending. The new data
            // arrives later through SignalResampled.
            return CreateChannelPointSeries(tickRange, channelViewportWidthAsInt);
        }

        /// <summary>
        /// Writes each point as tab-separated tick, min and max lines to a fixed local file.
        /// </summary>
        private void DebugOutputResampledSignal(IQueue<ResamplePoint> resampledChannel)
        {
            using (var sw = new StreamWriter(@"D:\TestSignal.txt"))
            {
                foreach (var resampledSignalValue in resampledChannel)
                {
                    sw.WriteLine("{0}\t{1}\t{2}", resampledSignalValue.Tick, resampledSignalValue.Ymin, resampledSignalValue.Ymax);
                }
            }
        }

        /// <summary>
        /// Builds a series for the buckets' channels with room for the given number of pixels.
        /// </summary>
        private ChannelPointSeries CreateChannelPointSeries(Int64Range tickRange, int size)
        {
            var series = new ChannelPointSeries(new List<int>(buckets.Keys), size);
            lock (syncRoot)
            {
                if (dirty == 0)
                {
                    foreach (var resampledChannel in resampledChannels)
                    {
                        // Points before the lower bound are removed permanently, not just skipped
                        // for this call.
                        while (resampledChannel.Value.Count > 0 && resampledChannel.Value[0].Tick < tickRange.LowerBound)
                            resampledChannel.Value.Dequeue();

                        foreach (var resampledSignalValue in resampledChannel.Value)
                        {
                            // Points are queued in tick order, so the first point past the upper
                            // bound ends that channel.
                            if (resampledSignalValue.Tick > tickRange.UpperBound)
                                break;
                            series.AddPointToChannel(resampledChannel.Key, resampledSignalValue);
                        }
                    }
                }
            }

            return series;
        }
        #endregion

        
    }
}
