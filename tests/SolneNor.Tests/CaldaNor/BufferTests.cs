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

            Assert.Equal(10, buffer.Get(1).Length);
            Assert.Equal(-3, buffer.Get(1, 30));
            Assert.Equal(2, buffer.Get(10L)[2]);
            Assert.Equal(-3, buffer.Min());
            Assert.Equal(7, buffer.Max());
            Assert.Equal(1, buffer.Min(2));
            Assert.Equal(0, buffer.Min(2, 0, 50));
        }
    }
}
