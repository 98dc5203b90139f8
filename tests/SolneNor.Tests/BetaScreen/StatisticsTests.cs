/*
 * Tests the statistics the Analyzer computes per measurement interval and electrode, and the
 * summary MetaAnalysis makes over electrodes. The first test runs two synthetic electrodes through
 * Signals.Analyze with one measurement from 1 s to 30 s. The second drives the Analyzer by hand
 * and stops the experiment inside the measurement while data keeps coming. The third fills a
 * MetaInput directly and calls MetaAnalysis.Create with the Maximum choice. Durations and
 * intervals are in µs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 3: the analyzer hands the spikes and bursts it finds to the statistician, which gives per measurement
    /// interval and electrode the spike count, burst count, burst duration, inter-burst interval and spikes per
    /// burst; MetaAnalysis.Create gives mean, standard deviation, minimum and maximum over the electrodes.
    /// </summary>
    public class StatisticsTests
    {
        [Fact]
        public void TheAnalyzerGivesTheStatisticsOfAMeasurementIntervalPerElectrodeAndOverElectrodes()
        {
            var data = new Dictionary<int, int[]>
            {
                // electrode 1: two bursts of 12 spikes, 5.5 s long, 9.5 s apart
                { 1, Signals.Make(35000000, Signals.Burst(5000000, 12, 500000).Concat(Signals.Burst(20000000, 12, 500000)), 11) },
                // electrode 2: one burst of 10 spikes, 5.4 s long
                { 2, Signals.Make(35000000, Signals.Burst(6000000, 10, 600000), 12) },
            };
            Analyzer analyzer = Signals.Analyze(data, 30000000);

            ResultsChannel electrode1 = analyzer.Results.Channels[1];
            Assert.Equal(24, electrode1.SpikeCountPerMeasurement[0]);
            Assert.Equal(2, electrode1.BurstCountPerMeasurement[0]);
            // 11 gaps × 500,000 µs = 5,500,000, and both bursts have that length.
            Assert.Equal(5500000, electrode1.BurstDurationStatisticsPerMeasurement[0].Mean);
            // The first burst ends at 10.5 s and the second starts at 20 s: 20,000,000 −
            // 10,500,000 = 9,500,000.
            Assert.Equal(9500000, electrode1.InterBurstIntervalStatisticsPerMeasurement[0].Mean);
            Assert.Equal(12, electrode1.SpikesPerBurstStatisticsPerMeasurement[0].Mean);

            ResultsChannel electrode2 = analyzer.Results.Channels[2];
            Assert.Equal(10, electrode2.SpikeCountPerMeasurement[0]);
            Assert.Equal(1, electrode2.BurstCountPerMeasurement[0]);
            // 9 gaps × 600,000 µs = 5,400,000, from 6 s to 11.4 s.
            Assert.Equal(5400000, electrode2.BurstDurationStatisticsPerMeasurement[0].Mean);
            // With a single burst there is no interval between bursts, so the statistic holds no
            // values.
            Assert.Equal(0, electrode2.InterBurstIntervalStatisticsPerMeasurement[0].Count);

            MetaAnalysis.MetaResults meta = analyzer.Results.MetaPerMeasurement[0];
            // (24 + 10) / 2 = 17.
            Assert.Equal(17, meta.SpikeCount.Mean);
            // Both counts lie 7 from the mean, 49 + 49 = 98, divided by n − 1 = 1, which is the
            // sample standard deviation (the population one would be 7).
            Assert.Equal(Math.Sqrt(98), meta.SpikeCount.StandardDeviation, 9);
            Assert.Equal((10d, 24d), (meta.SpikeCount.Minimum, meta.SpikeCount.Maximum));
            // (5,500,000 + 5,400,000) / 2 = 5,450,000, compared to 6 decimal places.
            Assert.Equal(5450000, meta.BurstDuration.Mean, 6);
            Assert.Equal(new List<int> { 1, 2 }, meta.ChannelIDs);
        }

        [Fact]
        public void TheResultsComputedWhenTheExperimentStopsStayWhenTheDataGoesOn()
        {
            // the series stops itself at 10 s, inside the measurement 1 s .. 20 s; the data stream goes on to 25 s
            var data = new Dictionary<int, int[]> { { 1, Signals.Make(25000000, new long[] { 3000000, 5000000, 7000000 }, 11) } };
            var analyzer = new Analyzer(new PropertyAnalysis(0));
            analyzer.SetInputStreamInfo(Signals.StreamInfo(1));
            analyzer.AddChannel(1);
            analyzer.StartAnalysis();
            analyzer.StartExperiment();
            analyzer.AddMeasurementInfo(1000000, 20000000);
            foreach (var packet in Signals.Packets(data))
            {
                // The stop comes when the packet starting at 10 s arrives, before it is added; all
                // three spikes (3 s, 5 s, 7 s) lie in earlier packets.
                if (packet.From == 10000000)
                {
                    analyzer.StopExperiment();
                    Assert.Equal(3, analyzer.Results.Channels[1].SpikeCountPerMeasurement[0]);
                }
                analyzer.AddData(packet);
            }

            // Packets up to 25 s are added after the stop, yet the count fixed at stop time stays
            // 3, and so does the mean over the single electrode.
            Assert.Equal(3, analyzer.Results.Channels[1].SpikeCountPerMeasurement[0]);
            Assert.Equal(3, analyzer.Results.MetaPerMeasurement[0].SpikeCount.Mean);
        }

        [Fact]
        public void MetaAnalysisTakesTheChosenValueOfEachElectrode()
        {
            var input = new MetaAnalysis.MetaInput(0);
            // Channels are added before the per-channel entries are written or added to.
            input.AddChannel(1);
            input.AddChannel(2);
            input.SpikeCountPerChannel[1] = 4;
            input.SpikeCountPerChannel[2] = 8;
            input.BurstDurationStatisticsPerChannel[1].Add(1000);
            input.BurstDurationStatisticsPerChannel[1].Add(3000);
            input.BurstDurationStatisticsPerChannel[2].Add(5000);

            // With Maximum, each electrode contributes the largest of its own values before mean,
            // minimum and maximum are taken over electrodes.
            MetaAnalysis.MetaResults maxima = MetaAnalysis.Create(input, PropertyStatistics.enStatisticalValue.Maximum);

            Assert.Equal((6d, 4d, 8d), (maxima.SpikeCount.Mean, maxima.SpikeCount.Minimum, maxima.SpikeCount.Maximum));
            // Electrode 1 gives max(1000, 3000) = 3000 and electrode 2 gives 5000, so the mean is
            // 4000. The spike counts are one value per electrode: (4 + 8) / 2 = 6.
            Assert.Equal(4000, maxima.BurstDuration.Mean);
            Assert.Equal(0, maxima.InterBurstInterval.Count);
        }
    }
}
