using System.Collections.Generic;
using global::WelraTra.Plots.Numerics;
using global::WelraTra.Plots.Series;
using Xunit;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Job 1: a sampled stream reduced to min/max points per pixel, by the three continuous-data resamplers.
    /// 100 samples (0.1 s at 1 kHz) shown on 10 pixels: 10 samples per point; point k covers samples 10k..10k+9
    /// and stands at the tick of its last sample, (10k + 9) * 1000 µs. Channel 1 then spans -100 - k .. 100 + k,
    /// channel 2 (the ramp) 10k .. 10k + 9.
    /// </summary>
    public class ResamplerTests
    {
        /// <summary>
        /// The 100 samples lie at ticks 0..99000, so this range holds all of them.
        /// </summary>
        private static readonly Int64Range Visible = new Int64Range(0, 99999);

        private static void AssertTenPointsBracketTheSamples(IChannelPointSeries points)
        {
            Assert.Equal(new List<int> { 1, 2 }, points.Channels);
            Assert.Equal(10, points.GetCount(1));
            Assert.Equal(10, points.GetCount(2));
            for (int k = 0; k < 10; k++)
            {
                Assert.Equal((10 * k + 9) * 1000L, points[1, k].Tick);
                // Block k of channel 1 holds -100 - k at sample 10k + 7 and 100 + k at sample 10k
                // + 3.
                Assert.Equal(-100 - k, points[1, k].Ymin);
                Assert.Equal(100 + k, points[1, k].Ymax);
                Assert.Equal((10 * k + 9) * 1000L, points[2, k].Tick);
                // Channel 2 is the ramp, so block k runs from 10k to 10k + 9.
                Assert.Equal(10 * k, points[2, k].Ymin);
                Assert.Equal(10 * k + 9, points[2, k].Ymax);
            }
        }

        [Fact]
        public void ResamplerContinuousDataGivesMinMaxPointsPerPixel()
        {
            // made for one sample per point; the viewport of 10 pixels asks for 10 samples per point
            var resampler = new ResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 1, 20);
            resampler.AddDataPackage(Packets.Signal(0, 100));

            var points = resampler.ResampleSignal(Visible, ResamplingType.MinMax, Packets.SampleRate, 10);

            AssertTenPointsBracketTheSamples(points);
        }

        [Fact]
        public void ConcurrentResamplerContinuousDataGivesMinMaxPointsPerPixel()
        {
            var resampler = new ConcurrentResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 1, 20);
            resampler.AddDataPackage(Packets.Signal(0, 100));

            // 100 pixels: one sample per point, as made; the packet is resampled on a background task
            Assert.True(Packets.WaitFor(() => resampler.ResampleSignal(Visible, ResamplingType.MinMax, Packets.SampleRate, 100).GetCount(2) == 100));
            // 10 pixels: the buffered packets are resampled anew on a background task
            IChannelPointSeries points = null;
            // A result with 10 points appears only after the background task has resampled again.
            // The lambda keeps the points from the last poll, which are the ones checked below.
            Assert.True(Packets.WaitFor(() => (points = resampler.ResampleSignal(Visible, ResamplingType.MinMax, Packets.SampleRate, 10)).GetCount(2) == 10));

            AssertTenPointsBracketTheSamples(points);
        }

        [Fact]
        public void LongRunningTaskResamplerContinuousDataGivesMinMaxPointsPerPixel()
        {
            // made for 10 samples per point, as SampledDataChannelSeries makes it; resamples on its long-running task
            var resampler = new LongRunningTaskResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 10, 20);
            resampler.AddDataPackage(Packets.Signal(0, 100));

            IChannelPointSeries points = null;
            // The first calls can return before the long-running task has handled the packet, so
            // the test polls until point 10 is there.
            Assert.True(Packets.WaitFor(() => (points = resampler.ResampleSignal(Visible, ResamplingType.MinMax, Packets.SampleRate, 10)).GetCount(2) == 10));

            AssertTenPointsBracketTheSamples(points);
        }

        [Fact]
        public void APointCollectsItsSamplesAcrossPacketsAndTheAdcStepFactorScalesThem()
        {
            // 10 samples per point, packets of 15 samples: point 1 takes samples 10..14 of the first packet and 15..19
            // of the second and stands at the tick of sample 19; the factor 0.5 turns ADC steps into µV
            var resampler = new ResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 10, 20, 0.5m);
            resampler.AddDataPackage(Packets.Signal(0, 15));
            resampler.AddDataPackage(Packets.Signal(15, 15));

            var points = resampler.ResampleSignal(new Int64Range(0, 29999), ResamplingType.MinMax, Packets.SampleRate, 3, 0.5m);

            // Each point stands at the tick of its block's last sample: samples 9, 19 and 29.
            Assert.Equal(new[] { 9000L, 19000L, 29000L }, new[] { points[2, 0].Tick, points[2, 1].Tick, points[2, 2].Tick });
            // On channel 2, point 1 covers ramp values 10..19; times 0.5 that gives 5.0..9.5.
            Assert.Equal(new[] { 5.0, 9.5 }, new[] { points[2, 1].Ymin, points[2, 1].Ymax });
            // On channel 1, point 1 holds 101 and -101; times 0.5 that gives ±50.5.
            Assert.Equal(new[] { -50.5, 50.5 }, new[] { points[1, 1].Ymin, points[1, 1].Ymax });
        }

        [Fact]
        public void OnlyThePointsOfTheVisibleTicksAreGiven()
        {
            var resampler = new ResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 10, 20);
            resampler.AddDataPackage(Packets.Signal(0, 100));

            // ticks 30000..69999 on 4 pixels: still 10 samples per point; points 3..6 (ticks 39000..69000)
            var points = resampler.ResampleSignal(new Int64Range(30000, 69999), ResamplingType.MinMax, Packets.SampleRate, 4);

            Assert.Equal(4, points.GetCount(2));
            Assert.Equal(39000, points[2, 0].Tick);
            Assert.Equal(69000, points[2, 3].Tick);
            // Point 3 covers samples 30..39, so its ramp minimum is 30.
            Assert.Equal(30, points[2, 0].Ymin);
        }

        [Fact]
        public void AddedPacketsOlderThanTheBufferLengthAreDropped()
        {
            var resampler = new ResamplerContinuousData(new List<int> { 1, 2 }, ResamplingType.MinMax, Packets.SampleRate, 10, 20);
            // BufferLength counts seconds, as the packet arithmetic below shows.
            resampler.BufferLength = 2;

            // packets of 1 s; adding the one from 3 s drops those that start at or before 3 s - 2 s
            for (int second = 0; second < 4; second++)
            {
                resampler.AddDataPackage(Packets.Signal(second * 1000, 1000));
            }

            // The packets from 0 s and 1 s are dropped. What is left runs from the start of the 2
            // s packet to the end of the 3 s packet, at 4000000.
            Assert.Equal(2000000, resampler.XMin);
            Assert.Equal(4000000, resampler.XMax);
            // The two packets kept hold 1000 samples each, 2000 in all.
            Assert.Equal(2000, resampler.Count());
        }
    }
}
