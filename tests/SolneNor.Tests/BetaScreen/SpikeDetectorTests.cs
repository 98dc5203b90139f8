using System.Collections.Generic;
using System.Linq;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 1: the spike detector measures mean and standard deviation of the first 500 ms (MeasureTime), sets the
    /// thresholds at 5 standard deviations and reports the spikes of the data through EvtAnalysis.
    /// </summary>
    public class SpikeDetectorTests
    {
        private static List<Spike> Detect(int[] data, PropertySpikeDetector settings)
        {
            var detected = new List<Spike>();
            var detector = new SpikeDetector(3, settings, new ResultsChannel(3));
            detector.EvtAnalysis += e => detected.AddRange(e.NewSpikes);
            detector.StartAnalysis();
            detector.StartExperiment();
            foreach (var packet in Signals.Packets(new Dictionary<int, int[]> { { 3, data } }))
            {
                detector.AddData(packet.Data[3].Data, packet.From, packet.To);
            }

            detector.Finish();
            return detected;
        }

        [Fact]
        public void AddDataReportsTheSpikesPlacedAfterTheMeasuringTime()
        {
            long[] spikeTimes = { 1000000, 1300000, 1650000, 2400000 };
            var settings = new PropertySpikeDetector { Tick = Signals.Tick };

            List<Spike> detected = Detect(Signals.Make(3000000, spikeTimes, 1), settings);

            Assert.Equal(spikeTimes, detected.Select(s => s.TimeStamp));
            Assert.All(detected, s => Assert.Equal(3, s.ChannelID));
            Assert.All(detected, s => Assert.Equal(1000, s.Amplitude));
        }

        [Fact]
        public void ASpikeWithinTheDeadTimeOfTheLastOneIsNotCounted()
        {
            var settings = new PropertySpikeDetector { Tick = Signals.Tick };

            List<Spike> detected = Detect(Signals.Make(2000000, new long[] { 1000000, 1030000, 1200000 }, 2), settings);

            Assert.Equal(new long[] { 1000000, 1200000 }, detected.Select(s => s.TimeStamp));
        }

        [Fact]
        public void WithTheTargetPositiveADownwardSpikeIsNotCounted()
        {
            var data = Signals.Make(2000000, new long[] { 1000000 }, 3);
            data[1500] = -1000;
            var settings = new PropertySpikeDetector { Tick = Signals.Tick, Target = PropertySpikeDetector.enTarget.Positive };

            List<Spike> detected = Detect(data, settings);

            Assert.Equal(new long[] { 1000000 }, detected.Select(s => s.TimeStamp));
        }
    }
}
