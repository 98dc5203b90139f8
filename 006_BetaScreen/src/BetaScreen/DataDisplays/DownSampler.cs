using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Class to do down sampling on a single channel
    /// </summary>
    public class DownSamplerChannel
    {
        #region member data

        /// <summary>
        /// This is fixed at construction. It chooses between the 10 and 2 Hz cascade and the single
        /// custom-rate list.
        /// </summary>
        private enDownSamplingMode currentDownSamplingMode;

        /// <summary>
        /// Grouping factor for the custom-rate list. 1 means the 100 Hz points are re-emitted
        /// unchanged.
        /// </summary>
        private int sampleEveryNsample = 1;
        private long m_TickInMICROsecs = 100; // initial default

        // these lists are to be "merged"
        // all lists (Extrama100Hz, Extrema10Hz, Extrema2Hz, ExtremaCustomSampleRate) shall be treated as buffers

        // fixed rate 100, 10 and 2 Hz list
        private List<(long tick, int data)> extremaList100Hz = new List<(long tick, int data)>();

        // derived 10 and 2 from 100 Hz
        private List<(long tick, int data)> extremaList10Hz = new List<(long tick, int data)>();
        private List<(long tick, int data)> extremaList2Hz = new List<(long tick, int data)>();

        // one down-sampled list
        private List<(long tick, int data)> extremaListCustomSampleRate = new List<(long tick, int data)>();

        // raw samples left over from the previous data chunk, not yet forming a full sub-chunk
        private List<(long tick, int data)> pendingSamples = new List<(long tick, int data)>();

        private readonly object threadLockObject = new object();

        // for performance reasons I can set a fixed frequency. testing could show that it is possible to set this maximum to a higher or lower value than 100 Hz
        private const int MAX_SAMPLES_NEEDED_PER_CHUNK = 2 * 2048;
        /// <summary>
        /// Two points per 20 ms sub-chunk give this 100 Hz base rate.
        /// </summary>
        private const double MAX_DOWNSAMPLING_FREQUENCY_IN_HZ = 100.0;

        // fixed channel
        private readonly int channelID;
        public int ID => channelID;

        #endregion

        #region methods

        public DownSamplerChannel(int id, enDownSamplingMode downSamplingMode)
        {
            channelID = id;
            currentDownSamplingMode = downSamplingMode;
        }

        /// <summary>
        /// Call this function before starting a BranelorBetaScreenProject if you want to set a variable DownSamplingFrequency. This is the case e.g. at a stop or pause data folder. Not in real-time data
        /// </summary>
        /// <param name="expectedDurationInSeconds"></param>
        public void SetVariableFrequency(long expectedDurationInSeconds)
        {
            // Example: 600 s gives 4096 / 600, about 6.83 Hz, so every 14 points are grouped. Up
            // to 40 s the rate reaches 100 Hz and the factor stays 1. A duration of 0 gives an
            // infinite double rate and also a factor of 1.
            double samplingFrequency = (double)MAX_SAMPLES_NEEDED_PER_CHUNK / expectedDurationInSeconds;
            if (samplingFrequency < MAX_DOWNSAMPLING_FREQUENCY_IN_HZ)
            {
                sampleEveryNsample = (int)(MAX_DOWNSAMPLING_FREQUENCY_IN_HZ / samplingFrequency);
                return;
            }
            sampleEveryNsample = 1;

        }

        /// <summary>
        /// Set the per-overriden sample tick of this channel in MICROseconds
        /// </summary>
        /// <param name="dataTick"></param>
        public void SetTick(long dataTick)
        {
            // The sample timestamps in GetExtrema are built from this value, so it must match the
            // stream.
            m_TickInMICROsecs = dataTick;
        }

        /// <summary>
        /// Call this function before starting a BranelorBetaScreenProject. Resets all internal states.
        /// </summary>
        public void Reset()
        {
            // Buffered extrema and leftover samples of a previous run would otherwise be merged
            // into the next one.
            lock (threadLockObject)
            {
                extremaList100Hz.Clear();
                extremaList10Hz.Clear();
                extremaList2Hz.Clear();
                extremaListCustomSampleRate.Clear();
                pendingSamples.Clear();
            }
        }

        /// <summary>
        /// Do down sampling for a data chunk of this channel.
        /// </summary>
        public DownSampledElectrodeData DoDownSampling(DataChunk<int> dataChunk)
        {
            var down = new DownSampledElectrodeData(ID);

            // A chunk for another channel returns an empty result.
            if (ID == dataChunk.ID)
            {
                List<(long tick, int data)> extrema100Hz = new List<(long tick, int data)>();
                List<(long tick, int data)> extrema10Hz = new List<(long tick, int data)>();
                List<(long tick, int data)> extrema2Hz = new List<(long tick, int data)>();

                List<(long tick, int data)> extremaCustomSampleRate = new List<(long tick, int data)>();

                lock (threadLockObject)
                {
                    // Each 100 Hz point is both returned and buffered, because the slower rates
                    // are derived from the buffer.
                    extrema100Hz = GetExtrema(dataChunk, m_TickInMICROsecs);

                    if (extrema100Hz.Count > 0)
						extremaList100Hz.AddRange(extrema100Hz);

                    if (currentDownSamplingMode == enDownSamplingMode.downSampleToMultipleSampleRates)
                    {
                        // Each group of 20 points at 100 Hz collapses to one min/max pair. The
                        // remainder waits in the buffer.
                        extrema10Hz = GetExtremaBuffered(ref extremaList100Hz, 10);

                        if (extrema10Hz.Count > 0)
                            extremaList10Hz.AddRange(extrema10Hz);

                        // This is derived from the 10 Hz list, not from the raw data, in groups of
                        // 10 points.
                        extrema2Hz = GetExtremaBuffered(ref extremaList10Hz, 5);

                        if (extrema2Hz.Count > 0)
                        {
                            extremaList2Hz.AddRange(extrema2Hz);
                        }
                    }
                    else
                        extremaCustomSampleRate = GetExtremaBuffered(ref extremaList100Hz, sampleEveryNsample);
                }
                // The lists are copied outside the lock. Only the points new in this call are
                // returned.
                down.Extrema100Hz.AddRange(extrema100Hz);
                down.Extrema10Hz.AddRange(extrema10Hz);
                down.Extrema2Hz.AddRange(extrema2Hz);
                down.ExtremaCustomSampleRate.AddRange(extremaCustomSampleRate);
            }
            return down;
        }

        /// <summary>
        /// This method takes a raw data chunk and cuts it into sub-chunks with less samples. Each sub-chunk is searched for maximum and minimum value locations. These extrema are then ttimestamped and added to "Extremas".
        /// </summary>
        /// <param name="dataChunk"></param>
        /// <param name="tickInMICROsecs"></param>
        /// <returns></returns>
        private List<(long tick, int data)> GetExtrema(DataChunk<int> dataChunk, long tickInMICROsecs)
        {
            var extremaList = new List<(long tick, int data)>();

            // This is the number of samples per 20 ms. Example: a 100 µs tick gives 200. The tick
            // must lie between 1 and 20000, or this becomes zero and the division below throws.
            int newDataSize = (int)(20000L / tickInMICROsecs);

            // Leftover samples from the last chunk go first, so sub-chunks can span chunk
            // boundaries.
            var samples = new List<(long tick, int data)>(pendingSamples);
            for (int i = 0; i < dataChunk.Data.Length; i++)
                samples.Add((dataChunk.TimeStamp + i * tickInMICROsecs, (int)dataChunk.Data[i]));

            int nSubChunks = samples.Count / newDataSize;

            // for each sub-chunk
            for (int currentSubchunkIndex = 0; currentSubchunkIndex < nSubChunks; ++currentSubchunkIndex)
            {
                var subChunkSamples = new List<(long tick, int data)>();

                int subChunkStart = currentSubchunkIndex * newDataSize;
                int subChunkEnd = subChunkStart + newDataSize - 1;

                for (int currentSample = subChunkStart; currentSample <= subChunkEnd; currentSample++)
                {
                    subChunkSamples.Add(samples[currentSample]);
                }

                var (minTick, minData, maxTick, maxData) = GetSampleLocationOfExtrema(subChunkSamples);

                // Minimum comes before maximum
                // --> save minimum and maximum
                if (minTick < maxTick)
                {
                    // Each pair is stored in time order so a plotted trace keeps the signal's
                    // shape.
                    extremaList.Add((minTick, minData));
                    extremaList.Add((maxTick, maxData));
                }
                else
                {
                    // Maximum comes before minimum
                    // --> save maximum and minimum
                    extremaList.Add((maxTick, maxData));
                    extremaList.Add((minTick, minData));
                }
            }

            // Samples that do not fill a whole sub-chunk are kept for the next call.
            pendingSamples = samples.GetRange(nSubChunks * newDataSize, samples.Count - nSubChunks * newDataSize);

            return extremaList;
        }

        /// <summary>
        /// Groups of 2 * sampleFactor points become one min/max pair. Consumed points are removed
        /// from the buffer and fewer than one group stays until the next call.
        /// </summary>
        private List<(long tick, int data)> GetExtremaBuffered(ref List<(long tick, int data)> bufferedExtrema, int sampleFactor)
        {
            var extremaList = new List<(long tick, int data)>();

            var size = bufferedExtrema.Count;
            if (size >= 2 * sampleFactor)
            {
                int newDataSize = 2 * sampleFactor;

                int nSubChunks = bufferedExtrema.Count / newDataSize;

                // for each sub-chunk
                for (int currentSubchunkIndex = 0; currentSubchunkIndex < nSubChunks; ++currentSubchunkIndex)
                {
                    var subChunkSamples = new List<(long tick, int data)>(bufferedExtrema.GetRange(currentSubchunkIndex * newDataSize, newDataSize));

                    var (minTick, minData, maxTick, maxData) = GetSampleLocationOfExtrema(subChunkSamples);

                    // Minimum comes before maximum
                    // --> save minimum and maximum
                    if (minTick < maxTick)
                    {
                        extremaList.Add((minTick, minData));
                        extremaList.Add((maxTick, maxData));
                    }
                    else
                    {
                        // Maximum comes before minimum
                        // --> save maximum and minimum
                        extremaList.Add((maxTick, maxData));
                        extremaList.Add((minTick, minData));
                    }
                }

                bufferedExtrema.RemoveRange(0, nSubChunks * newDataSize);
            }

            return extremaList;
        }

        /// <summary>
        /// Get the minimum and maximum from a list with samples (tick, data) value. Returns the respective ticks of the minimum and maximum.
        /// </summary>
        /// <param name="extremasPerSubchunk"></param>
        /// <returns></returns>
        private (long, int, long, int) GetSampleLocationOfExtrema(List<(long tick, int data)> extremasPerSubchunk)
        {
            // An empty list returns -1 ticks with the sentinel values.
            long minTick = -1;
            int minData = Int32.MaxValue;

            long maxTick = -1;
            int maxData = Int32.MinValue;

            // search every non-empty subchunk, odd or even sized
            if (extremasPerSubchunk.Count > 0)
            {
                foreach (var sample in extremasPerSubchunk)
                {
                    // The strict comparisons let the first sample win on ties.
                    if (sample.data < minData)
                    {
                        minData = sample.data;
                        minTick = sample.tick;
                    }

                    if (sample.data > maxData)
                    {
                        maxData = sample.data;
                        maxTick = sample.tick;
                    }
                }

                // A flat sub-chunk yields the same sample for both. The minimum is moved 1 µs
                // after it so the pair keeps two distinct, ordered ticks.
                if (minTick == maxTick)
                    minTick = maxTick + 1;

                // A tick stays -1 only if every value equals that extreme's sentinel; it is then
                // placed 1 µs after the other tick.
                if (minTick == -1)
                    minTick = maxTick + 1;

                if (maxTick == -1)
                    maxTick = minTick + 1;
            }

            return (minTick, minData, maxTick, maxData);
        }
        #endregion
    }

    /// <summary>
    /// Keeps one DownSamplerChannel per channel ID of the input stream.
    /// </summary>
    public class DownSampler
    {
        private Dictionary<int, DownSamplerChannel> perChannelDownSampling = new Dictionary<int, DownSamplerChannel>();

        private enDownSamplingMode currentDownSamplingMode;

        public DownSampler(enDownSamplingMode downSamplingMode)
        {
            currentDownSamplingMode = downSamplingMode;
        }

        /// <summary>
        /// Call this function before starting a BranelorBetaScreenProject.
        /// </summary>
        /// <param name="infoStreamAnalog"></param>
        public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
        {
            // The channels are rebuilt from scratch, which also drops all their buffered state.
            // Duplicate channel IDs make Add throw.
            perChannelDownSampling.Clear();

            foreach (InfoChannel infoChannel in infoStreamAnalog.Entities)
            {
                var downSampling = new DownSamplerChannel(infoChannel.ID, currentDownSamplingMode);
                downSampling.SetTick(infoChannel.Tick); // override tick
                perChannelDownSampling.Add(downSampling.ID, downSampling);
            }
        }

        /// <summary>
        /// Call this function before starting a BranelorBetaScreenProject if you want to set a variable DownSamplingFrequency. This is the case e.g. at a stop or pause data folder. Not in real-time data
        /// </summary>
        /// <param name="expectedDurationInSeconds"></param>
        public void SetVariableFrequency(long expectedDurationInSeconds)
        {
            // This only reaches channels that already exist, so it must follow SetInputStreamInfo.
            foreach (var e in perChannelDownSampling.Values)
            {
                e.SetVariableFrequency(expectedDurationInSeconds);
            }
        }

        /// <summary>
        /// Call this function before starting a BranelorBetaScreenProject.
        /// </summary>
        public void Reset()
        {
            foreach (var e in perChannelDownSampling.Values)
            {
                e.Reset();
            }
        }

        /// <summary>
        /// Do down sampling for a raw data packet, which normally has 4k samples.
        /// </summary>
        /// <param name="rawDataPacket"></param>
        /// <returns></returns>
        public Dictionary<int, DownSampledElectrodeData> DoDownSampling(RawDataPacket<int> rawDataPacket)
        {
            Dictionary<int, DownSampledElectrodeData> down = new Dictionary<int, DownSampledElectrodeData>();

            foreach (var kvp in rawDataPacket.Data)
            {
                // Channels not announced by SetInputStreamInfo are left out of the result.
                if (!perChannelDownSampling.ContainsKey(kvp.Key))
                    continue;

                down.Add(kvp.Key, perChannelDownSampling[kvp.Key].DoDownSampling(kvp.Value));
            }

            return down;
        }
    }
}
