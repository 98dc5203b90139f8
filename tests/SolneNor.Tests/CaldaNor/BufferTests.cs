/*
 * Tests CaldaNor.Buffer, which keeps a time window of samples for several channels. Each test sets
 * Tick first, then the window with ResizeBuffer, then adds channels and finally data given with
 * its start time. Values are then read back by channel, by time and as minima or maxima over a
 * range.
 */
using Xunit;

namespace SolneNor.Tests.CaldaNor
{
    public class BufferTests
    {
        [Fact]
        public void KeepsAMultiChannelTimeWindow()
        {
            var buffer = new global::CaldaNor.Buffer();
            buffer.Tick = 10;
            buffer.ResizeBuffer(0, 100, true);
            buffer.AddChannel(1);
            buffer.AddChannel(2);

            buffer.AddData(1, 20, new[] { 5, -3, 7 });
            buffer.AddData(2, 0, new[] { 1, 2 });

            // The window 0 .. 100 at a tick of 10 holds 10 samples per channel.
            Assert.Equal(10, buffer.Get(1).Length);
            // Channel 1's data starts at 20, so 5 sits at 20, -3 at 30 and 7 at 40.
            Assert.Equal(-3, buffer.Get(1, 30));
            Assert.Equal(2, buffer.Get(10L)[2]);
            // Without arguments, minimum and maximum span both channels: -3 and 7 come from
            // channel 1.
            Assert.Equal(-3, buffer.Min());
            Assert.Equal(7, buffer.Max());
            Assert.Equal(1, buffer.Min(2));
            Assert.Equal(0, buffer.Min(2, 0, 50));
        }

        [Fact]
        public void MinAndMaxOverTheWholeWindowStayInsideTheChannel()
        {
            var buffer = new global::CaldaNor.Buffer();
            buffer.Tick = 10;
            buffer.ResizeBuffer(0, 100, true);
            buffer.AddChannel(1);
            buffer.AddData(1, 80, new[] { -4, 9 });

            // to == To is allowed: the last sample (at 90) is the last one of the window
            Assert.Equal((-4, 9), (buffer.Min(1, 0, 100), buffer.Max(1, 0, 100)));
            Assert.Equal((-4, 9), (buffer.Min(0, 100), buffer.Max(0, 100)));
        }

        [Fact]
        public void ANewTickAfterTheWindowIsSetResizesTheChannelsAndAsksForTheirData()
        {
            var buffer = new global::CaldaNor.Buffer();
            buffer.Tick = 10;
            buffer.ResizeBuffer(100, 200, true);
            buffer.AddChannel(1);
            buffer.AddData(1, 100, new[] { 5, -3 });
            long from = 0, to = 0;
            buffer.EvtNeedUpdate += (o, args) => (from, to) = (args.From, args.To);

            // Halving the tick from 10 to 5 doubles each channel to 20 samples over 100 .. 200.
            // The old samples no longer fit the new spacing, so EvtNeedUpdate asks for the whole
            // window again.
            buffer.Tick = 5;

            Assert.Equal(20, buffer.Get(1).Length);
            Assert.Equal((100L, 200L), (from, to));
        }
    }
}
