/*
 * Exercises three data-stream building blocks: DataQueue's ordered delivery and state events,
 * slicing a RawDataPacket by time, and RingBuffer's time-indexed storage with eviction and reset.
 */
using System.Collections.Generic;
using System.Threading;
using Branelor.DataStream;
using Xunit;

namespace SolneNor.Tests.DataStream
{
    public class DataFlowTests
    {
        [Fact]
        public void DataQueueDeliversPacketsInOrderUntilFinished()
        {
            var queue = new DataQueue<int>();
            var received = new List<int>();
            var states = new List<enDataQueueState>();
            queue.EvtData += (sender, data) => received.Add(data);
            queue.EvtState += (sender, state) => states.Add(state.State);

            queue.Start();
            // This gives the started queue a moment before packets are added.
            Thread.Sleep(5);
            for (int i = 0; i < 5; i++)
                queue.Add(i);
            queue.Finish();

            // The assertions run right after Finish, so all five packets are expected to have been
            // delivered by the time Finish returns.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, received);
            Assert.Equal(new[] { enDataQueueState.Started, enDataQueueState.Finished }, states);
            Assert.False(queue.Running);
        }

        [Fact]
        public void RawDataPacketSlicesByTimeStamp()
        {
            var chunk = new DataChunk<int>(1, 1000, false, new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 });
            var packet = new RawDataPacket<int>(1000, 2000, new Dictionary<int, DataChunk<int>> { { 1, chunk } });

            // Samples lie at 1000 + 100 * i; 1150 moves up to 1200 (index 2), and 1500 is
            // exclusive, so indices 2 to 4 remain.
            var slice = packet.GetCopyFromTo(1150, 1500, 100);

            Assert.Equal(1200, slice.From);
            Assert.Equal(1500, slice.To);
            Assert.Equal(new[] { 2, 3, 4 }, slice.Data[1].Data);
            // An empty range yields null, not an empty packet.
            Assert.Null(packet.GetCopyFromTo(1500, 1500, 100));
        }

        [Fact]
        public void RingBufferKeepsTheNewestSamplesByTimeStamp()
        {
            var ring = new RingBuffer<int> { Size = 3, Tick = 10 };
            // Each chunk holds 3 samples 10 apart whose value is time / 10 + 100, covering 0 to
            // 110 in four chunks.
            for (long ts = 0; ts < 120; ts += 30)
                ring.Write(new DataChunk<int>(1, ts, false, new[] { (int)ts / 10 + 100, (int)ts / 10 + 101, (int)ts / 10 + 102 }));

            // With Size 3, the first chunk (0 to 20) is dropped, leaving 30 to 110.
            Assert.Equal(30, ring.From);
            Assert.Equal(110, ring.To);
            Assert.Equal(104, ring.Read(40));
            // The end time 90 is exclusive, so 50, 60, 70 and 80 are read.
            Assert.Equal(new[] { 105, 106, 107, 108 }, ring.Read(50, 90));
            Assert.Null(ring.Read(0, 20));
            // A single read of a dropped time gives default 0, while a range read gives null.
            Assert.Equal(0, ring.Read(0));
        }

        [Fact]
        public void RingBufferReadsNoSampleOfTheDataBeforeAReset()
        {
            var ring = new RingBuffer<int> { Size = 3, Tick = 10 };
            ring.Write(new DataChunk<int>(1, 0, false, new[] { 100, 101, 102 }));
            Assert.Equal(101, ring.Read(10));

            ring.Reset();

            // Time 20 held 102 before Reset; afterwards it reads as default 0.
            Assert.Equal(0, ring.Read(20));
        }
    }
}
