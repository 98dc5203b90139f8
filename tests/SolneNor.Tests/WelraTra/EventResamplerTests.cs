/*
 * Checks that ResamplerEventData windows the event time stamps of each of its channels to a
 * requested tick range, and trims its buffer against the current tick passed with each batch. The
 * first test resamples one batch over 0 .. 1 s. The second adds a later batch and reads back the
 * buffered stamps and the X bounds.
 */
using System.Collections.Generic;
using global::WelraTra.Plots.Numerics;
using global::WelraTra.Plots.Numerics.Resampler;
using Xunit;

namespace SolneNor.Tests.WelraTra
{
    /// <summary>
    /// Job 2: event time stamps (µs) of each channel windowed to the visible ticks; one point (tick, 0, 0) per event.
    /// </summary>
    public class EventResamplerTests
    {
        [Fact]
        public void EachChannelGivesItsEventsWithinTheVisibleTicks()
        {
            var resampler = new ResamplerEventData(new List<int> { 1, 2 });
            // Channel 3 is not one of the resampler's channels; only channels 1 and 2 come back in
            // the points.
            resampler.AddEventTimeStamps(new Dictionary<int, List<long>>
            {
                { 1, new List<long> { 100000, 500000, 1500000 } },
                { 2, new List<long> { 300000 } },
                { 3, new List<long> { 42 } }
            }, 1500000);

            var points = resampler.ResampleSignal(new Int64Range(0, 1000000), 500);

            Assert.Equal(new List<int> { 1, 2 }, points.Channels);
            Assert.Equal(2, points.GetCount(1));
            // 1500000 lies past the upper bound 1000000, so channel 1 gives two of its three
            // events.
            Assert.Equal(new[] { 100000L, 500000L }, new[] { points[1, 0].Tick, points[1, 1].Tick });
            Assert.Equal(1, points.GetCount(2));
            Assert.Equal(300000, points[2, 0].Tick);
            // An event carries no value, so both Ymin and Ymax are 0.
            Assert.Equal(0, points[2, 0].Ymin);
            Assert.Equal(0, points[2, 0].Ymax);
        }

        [Fact]
        public void EventsOlderThanTheBufferLengthBeforeTheCurrentTickAreDropped()
        {
            var resampler = new ResamplerEventData(new List<int> { 1, 2 });
            resampler.AddEventTimeStamps(new Dictionary<int, List<long>>
            {
                { 1, new List<long> { 100000, 500000, 1500000 } },
                { 2, new List<long> { 300000 } }
            }, 1500000);

            // buffer 1 s: at 1.8 s the events before 0.8 s go
            resampler.AddEventTimeStamps(new Dictionary<int, List<long>> { { 2, new List<long> { 1800000 } } }, 1800000);

            // The cut is 1800000 - 1000000 = 800000, so 100000, 500000 and 300000 go; channel 1
            // keeps 1500000 even though it got no new stamps.
            var buffered = resampler.GetAllBufferedEventTimeStamps();
            Assert.Equal(new List<long> { 1500000 }, buffered[1]);
            Assert.Equal(new List<long> { 1800000 }, buffered[2]);
            // XMin follows the oldest kept stamp over all channels and XMax the newest.
            Assert.Equal(1500000, resampler.XMin);
            Assert.Equal(1800000, resampler.XMax);
        }
    }
}
