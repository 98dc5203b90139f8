/*
 * Tests SpikeDetector on its own for a single channel with ID 3. Data comes from Signals, and the
 * spikes it reports through EvtAnalysis are collected. Detect runs the whole sequence
 * StartAnalysis, StartExperiment, AddData per packet and Finish. It then checks that the
 * ResultsChannel given to the constructor holds the same timestamps as the events. The tests cover
 * spike placement, the noise threshold, the dead time, a positive-only target and data whose
 * timestamps start a minute in.
 */
using System.Collections.Generic;
using System.Linq;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 1: the spike detector measures mean and standard deviation of the first 500 ms (MeasureTime), sets the
    /// thresholds at 5 standard deviations and reports the spikes of the data through EvtAnalysis; the results
    /// (Results.Spikes, the export's Spikes sheet) keep every one of them, also those Finish reports last.
    /// </summary>
    public class SpikeDetectorTests
    {
        private static List<Spike> Detect(int[] data, PropertySpikeDetector settings)
        {
            var detected = new List<Spike>();
            var results = new ResultsChannel(3);
            var detector = new SpikeDetector(3, settings, results);
            // The handler is attached before any data goes in, so every report, including those
            // Finish sends, lands in the list.
            detector.EvtAnalysis += e => detected.AddRange(e.NewSpikes);
            detector.StartAnalysis();
            detector.StartExperiment();
            foreach (var packet in Signals.Packets(new Dictionary<int, int[]> { { 3, data } }))
            {
                // Each packet carries one chunk keyed by channel ID, and its From and To in µs
                // give the detector the time of the samples.
                detector.AddData(packet.Data[3].Data, packet.From, packet.To);
            }

            detector.Finish();
            // This is compared after Finish because Finish can still report spikes that AddData
            // held back.
            Assert.Equal(detected.Select(s => s.TimeStamp), results.Spikes.Select(s => s.TimeStamp)); // the results keep them all, those Finish reports too
            return detected;
        }

        [Fact]
        public void AddDataReportsTheSpikesPlacedAfterTheMeasuringTime()
        {
            // Every time lies after the first 500 ms used to measure the noise; at 1 ms per sample
            // 1,650,000 µs is index 1650, which the next lines overwrite.
            long[] spikeTimes = { 1000000, 1300000, 1650000, 2800000 };
            var settings = new PropertySpikeDetector { Tick = Signals.Tick };

            var data = Signals.Make(3000000, spikeTimes, 1);
            // Random.Next(-20, 21) draws integers from -20 to 20, whose standard deviation is
            // sqrt((41² − 1) / 12) ≈ 11.8. Five of those is about 59, so 100 still crosses.
            data[1650] = 100; // a small spike, still beyond 5 standard deviations of the noise (about 12)
            data[1651] = -100;

            List<Spike> detected = Detect(data, settings);

            Assert.Equal(spikeTimes, detected.Select(s => s.TimeStamp));
            Assert.All(detected, s => Assert.Equal(3, s.ChannelID));
            // The amplitude is the upward peak value: 1000 for the full spikes, 100 for the small
            // one.
            Assert.Equal(new[] { 1000, 1000, 100, 1000 }, detected.Select(s => s.Amplitude));
        }

        [Fact]
        public void ASpikeIsPlacedAtItsPeakAndEndsWhenTheSignalComesBackBetweenTheThresholds()
        {
            long[] spikeTimes = { 1000000, 1300000, 1650000 };
            var data = Signals.Make(2000000, new long[0], 1);
            foreach (long time in spikeTimes)
            {
                // The signal reaches 400 at t and its peak of 900 one sample later, and no
                // negative sample follows.
                data[time / Signals.Tick] = 400; // rises over two samples, no downward part
                data[time / Signals.Tick + 1] = 900;
            }

            List<Spike> detected = Detect(data, new PropertySpikeDetector { Tick = Signals.Tick });

            // Placed at the peak, each spike is timed at t + 1000 µs, the second of its two raised
            // samples.
            Assert.Equal(spikeTimes.Select(t => t + Signals.Tick), detected.Select(s => s.TimeStamp));
            Assert.All(detected, s => Assert.Equal(900, s.Amplitude));
        }

        [Fact]
        public void TheThresholdsAreMeasuredOverTheMeasuringTimeAlsoWhenTheDataStartsLater()
        {
            var detected = new List<Spike>();
            // StartExperiment is not called here, and the thresholds still come from the first 500
            // ms of the data received.
            var detector = new SpikeDetector(3, new PropertySpikeDetector { Tick = Signals.Tick }, new ResultsChannel(3));
            detector.EvtAnalysis += e => detected.AddRange(e.NewSpikes);
            detector.StartAnalysis();
            foreach (var packet in Signals.Packets(new Dictionary<int, int[]> { { 3, Signals.Make(2000000, new long[] { 1000000, 1300000 }, 2) } }))
            {
                detector.AddData(packet.Data[3].Data, packet.From + 60000000, packet.To + 60000000); // the analysis starts a minute into the recording
            }

            detector.Finish();

            // The spikes at 1 s and 1.3 s of the data keep the 60 s offset: 61,000,000 and
            // 61,300,000 µs.
            Assert.Equal(new long[] { 61000000, 61300000 }, detected.Select(s => s.TimeStamp));
        }

        [Fact]
        public void ASpikeWithinTheDeadTimeOfTheLastOneIsNotCounted()
        {
            var settings = new PropertySpikeDetector { Tick = Signals.Tick };

            // The spike 30 ms after the first falls in the dead time and is dropped, while the one
            // 200 ms after is counted.
            List<Spike> detected = Detect(Signals.Make(2000000, new long[] { 1000000, 1030000, 1200000 }, 2), settings);

            Assert.Equal(new long[] { 1000000, 1200000 }, detected.Select(s => s.TimeStamp));
        }

        [Fact]
        public void WithTheTargetPositiveADownwardSpikeIsNotCounted()
        {
            var data = Signals.Make(2000000, new long[] { 1000000 }, 3);
            // A lone -1000 at 1.5 s has no upward part, and the spike at 1 s also has a -1000
            // right after its peak.
            data[1500] = -1000;
            var settings = new PropertySpikeDetector { Tick = Signals.Tick, Target = PropertySpikeDetector.enTarget.Positive };

            List<Spike> detected = Detect(data, settings);

            Assert.Equal(new long[] { 1000000 }, detected.Select(s => s.TimeStamp));
        }
    }
}
