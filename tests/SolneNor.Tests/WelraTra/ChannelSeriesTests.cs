using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using global::WelraTra.Plots.Numerics;
using global::WelraTra.Plots.Numerics.Resampler;
using global::WelraTra.Plots.Series;
using global::WelraTra.Plots.Series.Model;
using Xunit;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Job 3: channel series that hold live data for a plot, in a buffered channel series set.
    /// A series makes its resampler when it gets its IChannelLayout; every IChannelLayout carries a
    /// System.Windows.Size and cannot be loaded here, so the series get the resampler their ChannelLayout
    /// setter makes for channels 1 and 2 (and the set is made without a layout).
    /// </summary>
    public class ChannelSeriesTests
    {
        private static SampledDataChannelSeries<long, int, int> SampledSeries()
        {
            var series = new SampledDataChannelSeries<long, int, int> { SampleRate = Packets.SampleRate, ADCStepFactor = 1m };
            var resampler = new LongRunningTaskResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, series.SampleRate, 10.0, 20, series.ADCStepFactor);
            typeof(SampledDataChannelSeries<long, int, int>).GetField("resampler", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(series, resampler);
            return series;
        }

        private static EventDataChannelSeries<long, int> EventSeries()
        {
            var series = new EventDataChannelSeries<long, int>();
            typeof(EventDataChannelSeries<long, int>).GetField("resampler", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(series, new ResamplerEventData(new List<int> { 1, 2 }));
            return series;
        }

        [Fact]
        public void SeriesHoldTheAddedDataForTheVisibleRange()
        {
            var set = new BufferedChannelSeriesSet<long, int>(null);
            var sampled = SampledSeries();
            var events = EventSeries();
            set.Add(sampled);
            set.Add(events);
            var updates = new List<ChannelSeriesUpdateType>();
            set.SeriesUpdated += (sender, e) => updates.Add(e.ChannelSeriesUpdateType);

            sampled.AddData(Packets.Signal(0, 100));
            events.AddEventTimeStamps(new Dictionary<int, List<long>> { { 1, new List<long> { 20000, 70000 } }, { 2, new List<long> { 99000 } } }, 99000);

            // the added packet reaches the set as a data change
            Assert.Equal(new[] { ChannelSeriesUpdateType.SeriesDataChanged }, updates);
            // 0 .. 0.099999 s on 10 pixels: 10 samples per point, point k of channel 2 spans 10k .. 10k + 9
            var visible = new DoubleRange(0, 0.099999);
            IChannelPointSeries points = null;
            Assert.True(Packets.WaitFor(() => (points = sampled.ToChannelPointSeries(ResamplingType.MinMax, sampled.GetTickRange(visible), 10, false)).GetCount(2) == 10));
            Assert.Equal(new[] { 20.0, 29.0 }, new[] { points[2, 2].Ymin, points[2, 2].Ymax });
            Assert.Equal(new[] { -102.0, 102.0 }, new[] { points[1, 2].Ymin, points[1, 2].Ymax });
            var eventPoints = events.ToChannelPointSeries(ResamplingType.None, events.GetTickRange(new DoubleRange(0.05, 0.1)), 10, false);
            Assert.Equal(new[] { 70000L }, Enumerable.Range(0, eventPoints.GetCount(1)).Select(i => eventPoints[1, i].Tick));
            Assert.Equal(new[] { 99000L }, Enumerable.Range(0, eventPoints.GetCount(2)).Select(i => eventPoints[2, i].Tick));
            // X range of the set: from the first sample (0) to the end of the packet (0.1 s)
            Assert.Equal(new object[] { 0L, 100000L }, new object[] { set.XRange.LowerBound, set.XRange.UpperBound });
        }

        [Fact]
        public void SeriesAddedWhileTheSetIsSuspendedAreAnnouncedWhenItResumes()
        {
            var set = new BufferedChannelSeriesSet<long, int>(null);
            var updates = new List<ChannelSeriesUpdateType>();
            set.SeriesUpdated += (sender, e) => updates.Add(e.ChannelSeriesUpdateType);

            using (set.SuspendUpdates())
            {
                set.Add(SampledSeries());
                set.Add(EventSeries());
                Assert.Empty(updates);
            }

            Assert.Equal(new[] { ChannelSeriesUpdateType.SeriesDataChanged }, updates);
        }

        [Fact]
        public void TheSetKeepsBufferLengthSecondsInEachSeries()
        {
            var set = new BufferedChannelSeriesSet<long, int>(null);
            var sampled = SampledSeries();
            var events = EventSeries();
            set.Add(sampled);
            set.Add(events);

            set.BufferLength = 2;

            Assert.Equal(2, sampled.BufferLength);
            Assert.Equal(2, events.BufferLength);
            // packets of 1 s from 0 to 4 s: the packets that start before 4 s - 2 s go
            for (int second = 0; second < 4; second++)
            {
                sampled.AddData(Packets.Signal(second * 1000, 1000));
            }
            Assert.True(Packets.WaitFor(() => sampled.GetAllBufferedDataPackages().Select(p => p.From).SequenceEqual(new[] { 2000000L, 3000000L })));
            // events: at 3.9 s those before 1.9 s go
            events.AddEventTimeStamps(new Dictionary<int, List<long>> { { 1, new List<long> { 500000, 2500000 } } }, 2500000);
            events.AddEventTimeStamps(new Dictionary<int, List<long>> { { 1, new List<long> { 3900000 } } }, 3900000);
            Assert.Equal(new List<long> { 2500000, 3900000 }, events.GetAllBufferedEventTimeStamps()[1]);
        }

        [Fact]
        public void TheWindowedYRangeSpansTheRawSamplesOfAllChannelsWithinTheXRange()
        {
            var sampled = SampledSeries();
            sampled.AddData(Packets.Signal(0, 100));

            // samples 0..29 (ticks up to 29500 µs): channel 1 spans -102 .. 102, channel 2 0 .. 29
            var yRange = sampled.GetWindowedYRange(new DoubleRange(0, 0.0295));

            Assert.Equal(new object[] { -102, 102 }, new object[] { yRange.LowerBound, yRange.UpperBound });
        }
    }
}
