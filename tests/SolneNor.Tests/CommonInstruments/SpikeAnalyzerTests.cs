/*
 * Runs one spike train through the analyzer for channel 7 and compares what it reports with
 * hand-worked values: the interval and rate of each spike, the 0.5 s bins, the still-open bin, the
 * ISI histogram and the spike count. The train is split over two packets, so the values that span
 * the packet boundary show the analyzer carrying its state from one AnalyzeSpikes call to the
 * next. The channel is added, the settings are set and the first bin's start is fixed before any
 * spikes arrive.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using CommonInstruments.CommonSpikeAnalyzer;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 2: analyze a spike train with the analyzer the spike analyzer instrument holds: ISI, instantaneous rate,
    /// binned rate and count, ISI histogram.
    /// </summary>
    public class SpikeAnalyzerTests
    {
        private static SpikeTimestampsEventArgs Spikes(int id, long from, long to, params long[] times)
        {
            var stream = new StreamID(EnStreamType.SpikeTimestamps, EnStreamSpecificType.SpikeTimestamps, "Spike Timestamps");
            return new SpikeTimestampsEventArgs(stream, new DataTimeStamp(id, from, to, false, times.Select(t => new TimeStamp(t, 0)).ToArray()));
        }

        [Fact]
        public void AnalyzesIntervalsRatesBinsAndHistogramOfASpikeTrain()
        {
            var analyzer = new Analyzer();
            analyzer.AddAnalyzer(7);
            analyzer.SetSettings(new SpikeAnalyzerSettings { BinTime = 500_000_000 }); // 0.5 s
            // Bins count from 0, so they end at 500_000, 1_000_000, 1_500_000 µs and so on.
            analyzer.SetStartTimeForFirstBin(0);

            // spikes (µs) in two packets [0, 1 s) and [1 s, 2 s)
            analyzer.AnalyzeSpikes(Spikes(7, 0, 1_000_000, 100_000, 125_000, 145_000, 700_000), out SpikeAnalyzerEvent perSpike1, out SpikeAnalyzerEvent bins1);
            analyzer.AnalyzeSpikes(Spikes(7, 1_000_000, 2_000_000, 1_200_000), out SpikeAnalyzerEvent perSpike2, out SpikeAnalyzerEvent bins2);

            List<SpikeAnalyzerData> spikes = perSpike1.AnalyzerData.Concat(perSpike2.AnalyzerData).ToList();
            Assert.Equal(7, perSpike1.ID);
            Assert.True(double.IsNaN(spikes[0].isi));
            // The intervals are the differences of neighbouring times, for example 125_000 -
            // 100_000 = 25_000. The last one, 1_200_000 - 700_000, crosses the packet boundary.
            Assert.Equal(new[] { 25_000.0, 20_000, 555_000, 500_000 }, spikes.Skip(1).Select(s => s.isi));
            // The rate is the inverse of the interval in seconds: 1 / 0.025 s = 40 Hz, and 1 / 0.5
            // s = 2 Hz.
            Assert.Equal(40.0, spikes[1].frequency, 9);
            Assert.Equal(2.0, spikes[4].frequency, 9);

            // bins of 0.5 s, closed when a packet reaches their end: 3, 1, 1 and 0 spikes
            List<SpikeAnalyzerData> bins = bins1.AnalyzerData.Concat(bins2.AnalyzerData).ToList();
            // The first packet ends at 1_000_000, which closes two bins. The second packet ends at
            // 2_000_000 and closes the next two.
            Assert.Equal(new[] { 500_000L, 1_000_000, 1_500_000, 2_000_000 }, bins.Select(b => b.timestamp));
            Assert.Equal(new[] { 3.0, 1, 1, 0 }, bins.Select(b => b.number));
            Assert.Equal(new[] { 6.0, 2, 2, 0 }, bins.Select(b => b.frequency));
            // At 2_600_000 the bin ending at 2_500_000 has passed without being reported, so it
            // comes back here with no spikes.
            SpikeAnalyzerData open = analyzer.GetAnalyzerDataForMissingBins(2_600_000)[7].AnalyzerData.Single();
            Assert.Equal((2_500_000L, 0.0), (open.timestamp, open.number));

            // ISI histogram: 10 ms columns, intervals above 1 s left out
            long[] histogram = analyzer.GetHistograms()[7];
            Assert.Equal(100, histogram.Length);
            // The 20 ms and 25 ms intervals both fall in column 2, 500 ms falls in column 50 and
            // 555 ms in column 55. The NaN interval of the first spike is not counted.
            Assert.Equal((2L, 1L, 1L, 4L), (histogram[2], histogram[50], histogram[55], histogram.Sum()));
            Assert.Equal(5, analyzer.GetTotalNumberOfSpikes(7));
        }
    }
}
