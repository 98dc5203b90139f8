using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using global::BetaScreen.Analysis;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Electrode data the Beta-Screen tests make: small noise with spikes (one sample up, the next one down) at
    /// given times, cut into packets as the data source sends them, and the analysis of it.
    /// </summary>
    internal static class Signals
    {
        /// <summary>
        /// 1 ms per sample, so a time in µs divided by Tick gives the sample index: 1650000 µs is
        /// sample 1650.
        /// </summary>
        public const long Tick = 1000;            // µs per sample (1 kHz)
        public const long PacketDuration = 100000; // µs per packet

        /// <summary>Spike times of a burst: count spikes from start, interval apart (µs).</summary>
        public static IEnumerable<long> Burst(long start, int count, long interval)
        {
            return Enumerable.Range(0, count).Select(i => start + i * interval);
        }

        /// <summary>Noise of +-20 with a spike (+1000, then -1000) at each spike time.</summary>
        public static int[] Make(long duration, IEnumerable<long> spikeTimes, int seed)
        {
            var random = new Random(seed);
            // One sample per tick: 3000000 µs gives 3000 samples.
            var data = new int[duration / Tick];
            for (int i = 0; i < data.Length; i++)
            {
                // The upper bound of Next is exclusive, so the noise runs from -20 to 20. The
                // fixed seed makes the same noise on every run.
                data[i] = random.Next(-20, 21);
            }

            foreach (long time in spikeTimes)
            {
                // A spike time must lie at least one tick before the end of the data, or index + 1
                // is out of range.
                int index = (int)(time / Tick);
                data[index] = 1000;
                data[index + 1] = -1000;
            }

            return data;
        }

        /// <summary>Cuts the data of each channel into packets.</summary>
        public static IEnumerable<RawDataPacket<int>> Packets(Dictionary<int, int[]> dataPerChannel)
        {
            // 100 samples per packet.
            int samplesPerPacket = (int)(PacketDuration / Tick);
            // Every channel is taken to be as long as the first one. An empty dictionary makes
            // First throw.
            int length = dataPerChannel.Values.First().Length;
            for (int first = 0; first < length; first += samplesPerPacket)
            {
                long from = first * Tick;
                var chunks = new Dictionary<int, DataChunk<int>>();
                foreach (var channel in dataPerChannel)
                {
                    chunks.Add(channel.Key, new DataChunk<int>(channel.Key, from, false, channel.Value.Skip(first).Take(samplesPerPacket).ToArray()));
                }

                // The last packet's To is always a full PacketDuration after From, even if fewer
                // samples remain.
                yield return new RawDataPacket<int>(from, from + PacketDuration, chunks);
            }
        }

        /// <summary>Analyzes the data of each channel with the default settings, one measurement from 1 s to measurementTo (µs).</summary>
        public static Analyzer Analyze(Dictionary<int, int[]> dataPerChannel, long measurementTo)
        {
            var analyzer = new Analyzer(new PropertyAnalysis(0));
            analyzer.SetInputStreamInfo(StreamInfo(dataPerChannel.Keys.ToArray()));
            foreach (int id in dataPerChannel.Keys)
            {
                analyzer.AddChannel(id);
            }

            analyzer.StartAnalysis();
            analyzer.StartExperiment();
            // The measurement starts at 1 s, after the first 500 ms that the spike detector uses
            // for its thresholds.
            analyzer.AddMeasurementInfo(1000000, measurementTo);
            foreach (var packet in Packets(dataPerChannel))
            {
                analyzer.AddData(packet);
            }

            analyzer.Finish();
            return analyzer;
        }

        /// <summary>The stream info giving each channel the tick.</summary>
        public static InfoStreamAnalog StreamInfo(params int[] channels)
        {
            var info = new InfoStreamAnalog();
            foreach (int id in channels)
            {
                // ConversionFactor 1 keeps the raw values as they are; the export test reads a raw
                // 1000 as 1000 µV.
                info.Entities.Add(new InfoChannel { ID = id, Tick = Tick, ConversionFactor = 1 });
            }

            return info;
        }

        /// <summary>Electrodes named E&lt;hw id&gt; with the given hardware IDs.</summary>
        public static List<MeaElectrode> Electrodes(params int[] hardwareIDs)
        {
            var electrodes = new List<MeaElectrode>();
            for (int i = 0; i < hardwareIDs.Length; i++)
            {
                var electrode = new MeaElectrode(i, 0, "E" + hardwareIDs[i], 0, i, MeaElectrode.EnElectrodeType.Recording);
                // The hardware ID is set apart from the index i, so it can differ from the
                // position in the list.
                electrode.SetHardwareID(hardwareIDs[i]);
                electrodes.Add(electrode);
            }

            return electrodes;
        }
    }
}
