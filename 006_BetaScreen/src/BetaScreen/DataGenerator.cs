/*
 * Simulates multichannel neural recordings as bursts of spikes over uniform noise and emits them
 * as fixed-length raw data packets. Each channel has its own sample buffer. A fast timer tops up
 * any buffer that is running low on a background task, and a slower timer cuts one packet's worth
 * of samples from every buffer and raises EvtData. Both timers run on thread-pool threads, so the
 * buffers and burst bookkeeping are only touched under stackLock. Start must run before the timers
 * fire, because it creates the per-channel entries that the callbacks index directly.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading.Tasks;
using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;


namespace BetaScreen
{

    /// <summary>
    /// Sample values are in digits, i.e. nanovolts divided by ConversionFactor, and times are in
    /// microseconds.
    /// </summary>
    public class DataGenerator
    {

        /// <summary>
        /// Per-channel queue of pending samples, keyed by channel id; packets consume from the
        /// front and Refill appends at the back.
        /// </summary>
        private Dictionary<int, List<int>> stack;
        /// <summary>
        /// Estimated stream times of the first and last sample of the most recent burst per
        /// channel; lastBurstEnd decides when the next burst may start.
        /// </summary>
        private Dictionary<int, long> lastBurstBegining;
        private Dictionary<int, long> lastBurstEnd;
        /// <summary>
        /// Samples per packet: 100 ms interval is 100000 µs, divided by a 100 µs Tick gives 1000.
        /// </summary>
        private int auo { get { return (int) ((long) (GenerateDataTimer.Interval * 1000) / Tick); } }
        private object stackLock = new object();
        /// <summary>
        /// Stream clock in microseconds at the start of the next packet; advanced only after each
        /// packet is emitted.
        /// </summary>
        private long timePosition = 0;

        private Timer GenerateDataTimer;
        private Timer SamplingTimer;
        private Random rand = new Random();
        private StreamID streamId;

        public event Action<DataPacketEventArgs> EvtData;

        public int ConversionFactor { get; set; }               // the conversion factor in nV/digit (for DataPackets)
        public long Noise { get; set; }                         // nV
        public long Tick { get; set; }                          // microsecond

        public long SpikeAmplitude { get; set; }                // nV
        public int SpikeAmplitudeTolerance { get; set; }        // percentage
        public long SpikeDuration { get; set; }                 // microsecond
        public int SpikeDurationTolerance { get; set; }         // percentage

        public int SpikesPerBurst { get; set; }                 // count
        public int SpikesPerBurstTolerance { get; set; }        // percentage
        public long InterSpikeIntervalStartBurst { get; set; }  // microsecond
        public long InterSpikeIntervalEndBurst { get; set; }    // microsecond
        public int InterSpikeIntervalTolerance { get; set; }    // percentage
        public long BurstDeadTime { get; set; }                 // microsecond
        public int NumberOfHeadstages { get; set; }             // channels
        public int NumberOfElectrodesPerHeadstage { get; set; } // channels
        public int ChannelOffsetPerHeadstage { get; set; }      // channels offset

        public bool IsRunning { get; private set; }             // generator state

        public DataGenerator()
        {
            IsRunning = false;
            stack = new Dictionary<int, List<int>>();
            lastBurstBegining = new Dictionary<int, long>();
            lastBurstEnd = new Dictionary<int, long>();

            // With these defaults the noise bound is 5000000 / 59605 = 83 digits and the spike
            // amplitude is 30000000 / 59605 = 503 digits, both by integer division.
            ConversionFactor = 59605;
            Noise = 5 * 1000 * 1000;
            Tick = 100;

            SpikeAmplitude = 30 * 1000 * 1000;
            SpikeAmplitudeTolerance = 10;
            SpikeDuration = 50 * 1000;
            SpikeDurationTolerance = 10;

            SpikesPerBurst = 20;
            SpikesPerBurstTolerance = 30;
            InterSpikeIntervalStartBurst = 100 * 1000;
            InterSpikeIntervalEndBurst = 10 * 100 * 1000;
            InterSpikeIntervalTolerance = 10;
            // 10000000 µs, i.e. a 10 s minimum gap after a burst ends before another may begin.
            BurstDeadTime = 100 * 1000 * 100;

            NumberOfHeadstages = 4;
            NumberOfElectrodesPerHeadstage = 5;
            // Channel ids are headstage * 32 + electrode, giving 0-4, 32-36, 64-68 and 96-100 for
            // the defaults.
            ChannelOffsetPerHeadstage = 32;


            // Checks buffer levels every 50 ms, twice per packet, so refills can keep ahead of
            // consumption.
            SamplingTimer = new Timer();
            SamplingTimer.Enabled = false;
            SamplingTimer.Interval = 50;
            SamplingTimer.AutoReset = true;
            SamplingTimer.Elapsed += SamplingTimerElapsed;

            GenerateDataTimer = new Timer();
            GenerateDataTimer.Enabled = false;
            GenerateDataTimer.Interval = 100;
            GenerateDataTimer.AutoReset = true;
            GenerateDataTimer.Elapsed += GenerateDataTimerElapsed;

            streamId = new StreamID(EnStreamType.AUXSignal, EnStreamSpecificType.AUX_ANALOG, "SignalGenerator");
        }

        /// <summary>
        /// Finds channels at or below three packets of samples under the lock, then releases it
        /// before calling Refill, which takes the lock again on its own task.
        /// </summary>
        private void SamplingTimerElapsed(Object source, ElapsedEventArgs e)
        {
            List<int> toRefill = new List<int>();
            // 3 * 1000 = 3000 samples with the defaults, so each buffer is kept about 300 ms ahead
            // of the stream.
            int samplesPerTick = 3 * auo;

            lock (stackLock)
            {
                if (stack.Count > 0)
                {
                    {
                        foreach (KeyValuePair<int, List<int>> kvp in stack)
                        {
                            if (kvp.Value.Count <= samplesPerTick)
                            {
                                toRefill.Add(kvp.Key);
                            }
                        }
                    }
                }
            }
            Refill(toRefill, samplesPerTick);
        }

        /// <summary>
        /// Every packet chunk is cut from the buffers, so each channel must already hold at least
        /// auo samples; GetRange throws otherwise.
        /// </summary>
        private void GenerateDataTimerElapsed(Object source, ElapsedEventArgs e)
        {
            long packetDuration = (long) (GenerateDataTimer.Interval * 1000);
            long packetStartTime = timePosition;
            long packetEndTime = timePosition + packetDuration;


            Dictionary<int, DataChunk<int>> dc = new Dictionary<int, DataChunk<int>>();

            lock (stackLock)
            {
                for (int electrode = 0; electrode < NumberOfElectrodesPerHeadstage; electrode++)
                {
                    // This loop runs over headstages; the id formula matches the keys built in
                    // Start.
                    for (int channel = 0; channel < NumberOfHeadstages; channel++)
                    {
                        int id = electrode + (channel * ChannelOffsetPerHeadstage);
                        int[] data = stack[id].GetRange(0, auo).ToArray();
                        dc.Add(id, new DataChunk<int>(id, timePosition, false, data));
                        stack[id].RemoveRange(0, auo);
                    }
                }
            }

            // The clock moves forward only after the packet is raised, so packetStartTime matches
            // each chunk's timestamp.
            EvtData?.Invoke(new DataPacketEventArgs(streamId, new RawDataPacket<int>(packetStartTime, packetEndTime, dc)));
            timePosition += packetDuration;
        }

        /// <summary>
        /// Runs on a pool thread without being awaited by the timer, so two refills for one channel
        /// may queue; the later one adds nothing once the while condition is met.
        /// </summary>
        private async void Refill(List<int> electrodes, int requiredDataLength)
        {
            await Task.Run(() =>
            {
                lock (stackLock)
                {
                    foreach (int electrode in electrodes)
                    {
                        if (stack.ContainsKey(electrode))
                        {
                            while (stack[electrode].Count < requiredDataLength)
                            {
                                // Gives a one-in-599999 chance per iteration with a 100 µs Tick,
                                // since Random.Next excludes its upper bound.
                                int probability = (int) (60000000 / Tick);
                                bool random = (rand.Next(1, probability) == 1);

                                // A burst needs the dead time to have passed and either the random
                                // hit or 60 s since the last burst. From Start, lastBurstEnd is
                                // -10000000, so no burst is possible at time 0, and one is forced
                                // once timePosition reaches 50000000.
                                if (timePosition > (lastBurstEnd[electrode] + BurstDeadTime)
                                    && (random || timePosition - lastBurstEnd[electrode] >= 60000000))
                                {
                                    // The burst's first sample will be emitted after the samples
                                    // already queued, so its start is the clock plus queued count
                                    // times Tick.
                                    lastBurstBegining[electrode] = timePosition + (stack[electrode].Count * Tick);
                                    List<int> burst = GenerateBurst();

                                    lastBurstEnd[electrode] = lastBurstBegining[electrode] + (burst.Count * Tick);
                                    stack[electrode].AddRange(burst);
                                }
                                else
                                {
                                    // Noise of one Tick's duration adds exactly one sample, so the
                                    // loop rechecks the burst condition per sample.
                                    stack[electrode].AddRange(GenerateNoise(Tick));
                                }
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Spikes alternate with noise gaps whose lengths rise linearly from about the start
        /// interval to the end interval; the last spike has no gap after it.
        /// </summary>
        private List<int> GenerateBurst()
        {
            List<int> burst = new List<int>();
            // With 20 and 30 % this yields 14 to 26 spikes, since the random factor ranges from
            // 0.70 to 1.29.
            int spikes = (int) Distort(SpikesPerBurst, SpikesPerBurstTolerance);

            List<long> interSpikeIntervals = new List<long>();
            // For 20 spikes: (1000000 - 100000) / 19 ≈ 47368 µs added per successive gap, on top
            // of a freshly distorted start interval.
            double interSpikeDifference = (InterSpikeIntervalEndBurst - InterSpikeIntervalStartBurst) / (double) (spikes - 1);
            for (int i = 0; i < spikes - 1; i++)
            {
                interSpikeIntervals.Add(Distort(InterSpikeIntervalStartBurst, InterSpikeIntervalTolerance)
                                        + ((long) (i * interSpikeDifference)));
            }

            for (int i = 0; i < spikes; i++)
            {
                burst.AddRange(GenerateSpike());

                if (i < interSpikeIntervals.Count)
                {
                    burst.AddRange(GenerateNoise(interSpikeIntervals[i]));
                }
            }

            return burst;
        }

        /// <summary>
        /// Scales value by a random whole percentage in [100 - tolerance, 100 + tolerance), e.g. 10
        /// gives 0.90 to 1.09, rounded half away from zero.
        /// </summary>
        private long Distort(long value, int tolerance)
        {
            return (long)Math.Round((value * (rand.Next(100 - tolerance, 100 + tolerance) / 100.0)), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Produces duration / Tick uniform samples in [-bound, bound), where bound is Noise /
        /// ConversionFactor; durations shorter than one Tick give an empty list.
        /// </summary>
        private List<int> GenerateNoise(long duration)
        {
            List<int> ret = new List<int>();
            for (long d = 0; d < duration / Tick; d++)
            {
                ret.Add(rand.Next(-(int) (Noise / ConversionFactor), (int) (Noise / ConversionFactor)));
            }
            return ret;
        }

        /// <summary>
        /// Builds a triangular biphasic waveform over noise: the first quarter rises from 0 to the
        /// peak, the middle half falls linearly from the peak to the trough, and the last quarter
        /// rises from the trough back toward 0.
        /// </summary>
        private List<int> GenerateSpike()
        {
            List<int> ret = new List<int>();

            // The peak and trough are distorted independently, so the waveform is usually not
            // symmetric.
            int amplitudePeak = (int) Distort(SpikeAmplitude / ConversionFactor, (int) SpikeAmplitudeTolerance);
            int amplitudeTrough = (-1) * (int) Distort(SpikeAmplitude / ConversionFactor, (int) SpikeAmplitudeTolerance);

            // 50000 µs distorted by ±10 % gives about 450 to 545 samples at a 100 µs Tick.
            long duration = Distort(SpikeDuration, SpikeDurationTolerance);

            ret = GenerateNoise(duration);
            int length = ret.Count;

            // Quarter lengths use integer division. For 500 samples and peak 503: slope 503 / 125
            // = 4.024, and sample 124 gets 499 added.
            double gradientIncreasing = (double) amplitudePeak / (double) (length / 4);
            double gradientPeak = (double) (amplitudePeak - amplitudeTrough) / (double) (length / 2);
            // The trough is negative, so this slope is positive and lifts the tail back toward
            // zero.
            double gradientDecreasing = -1.0 * amplitudeTrough / (length / 4);
            for (int i = 0; i < length; i++)
            {
                if (i < length / 4)
                {
                    ret[i] = ret[i] + (int) (i * gradientIncreasing);
                }
                else if (i < length * 3 / 4)
                {
                    ret[i] = ret[i] + amplitudePeak
                                    - (int) ((i - (length / 4)) * gradientPeak);
                }
                else
                {
                    ret[i] = ret[i] + amplitudeTrough
                                    + (int) ((i - (length * 3 / 4)) * gradientDecreasing);
                }
            }

            return ret;
        }

        /// <summary>
        /// Resets the clock and rebuilds every channel entry before the timers start, so neither
        /// callback finds a missing key.
        /// </summary>
        public void Start()
        {
            IsRunning = true;
            timePosition = 0;
            stack.Clear();
            lastBurstBegining.Clear();
            lastBurstEnd.Clear();

            for (int j = 0; j < NumberOfHeadstages; j++)
            {
                for (int i = 0; i < NumberOfElectrodesPerHeadstage; i++)
                {
                    stack.Add((j * ChannelOffsetPerHeadstage) + i, new List<int>());
                    lastBurstBegining.Add((j * ChannelOffsetPerHeadstage) + i, 0);
                    lastBurstEnd.Add((j * ChannelOffsetPerHeadstage) + i, -(this.BurstDeadTime));
                }
            }

            SamplingTimer.Start();
            GenerateDataTimer.Start();
        }

        /// <summary>
        /// The sample buffers are kept, but Start clears them before the next run.
        /// </summary>
        public void Stop()
        {
            SamplingTimer.Stop();
            GenerateDataTimer.Stop();
            IsRunning = false;
        }
    }
}
