/*
 * Tests the raw data file dispatcher on a recording written by RawRecording. A Listener logs every
 * event the dispatcher raises, in order, and collects analog packets, spike timestamps and cutout
 * segments per channel. Each test starts or replays streams, waits for the Finished state and
 * compares the results with samples computed by Samples. The cases cover cutting analog packets,
 * timestamps and cutouts to a region of interest, the order of stream, region and recording end
 * events, and a replay that repeats the recording until Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using Xunit;

namespace SolneNor.Tests.RawDataFileIO
{
    public class DispatcherTests
    {
        /// <summary>
        /// Milliseconds to wait for Finished; a false Wait fails the test instead of hanging it.
        /// </summary>
        private const int Timeout = 10000;

        /// <summary> Records what a dispatcher raises, in order, as the explorers receive it. </summary>
        private sealed class Listener
        {
            /// <summary>
            /// Entries in arrival order: "data" with the packet's From, "timestamps", "segments",
            /// "end" with the stream, or the name of the dispatcher state.
            /// </summary>
            public readonly List<string> Log = new List<string>();
            public readonly List<RawDataPacket<int>> Packets = new List<RawDataPacket<int>>();
            public readonly Dictionary<int, List<long>> TimeStamps = new Dictionary<int, List<long>>();
            public readonly Dictionary<int, List<long>> Segments = new Dictionary<int, List<long>>();
            /// <summary>
            /// Set when the dispatcher reaches Finished; the test thread waits on it because the
            /// events are raised while the dispatch runs.
            /// </summary>
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim();
            /// <summary>
            /// Called after the packet is stored, so Packets.Count already includes it.
            /// </summary>
            public Action<RawDataPacket<int>> OnPacket;

            public Listener(Dispatcher dispatcher)
            {
                dispatcher.EvtRawDataInt32 += (stream, packet) =>
                {
                    Add("data " + packet.From, () => Packets.Add(packet));
                    OnPacket?.Invoke(packet);
                };
                dispatcher.EvtTimestamp += (stream, from, to, data) => Add("timestamps", () =>
                {
                    foreach (var kv in data)
                    {
                        Get(TimeStamps, kv.Key).AddRange(kv.Value.TimeStamps.Select(t => t.Timestamp));
                    }
                });
                dispatcher.EvtSegments += (stream, from, to, data) => Add("segments", () =>
                {
                    foreach (var kv in data)
                    {
                        Get(Segments, kv.Key).AddRange(kv.Value.Select(s => s.TimeStamp));
                    }
                });
                dispatcher.EvtStreamFinished += stream => Add("end " + stream, null);
                dispatcher.EvtState += (sender, e) =>
                {
                    Add(e.State.ToString(), null);
                    if (e.State == DispatcherBase.enState.Finished)
                    {
                        Finished.Set();
                    }
                };
            }

            /// <summary>
            /// Returns the channel's list, creating and storing an empty one on first use.
            /// </summary>
            private static List<long> Get(Dictionary<int, List<long>> d, int key) => d.TryGetValue(key, out var l) ? l : d[key] = new List<long>();

            private void Add(string entry, Action action)
            {
                // One lock covers both the log entry and its data, so Log stays in the same order
                // as the collected data even if events come from more than one thread.
                lock (Log)
                {
                    Log.Add(entry);
                    action?.Invoke();
                }
            }
        }

        private static Dispatcher Open(RawRecording rec)
        {
            // FileMagic is set to the recording's magic before the file is opened.
            var dispatcher = new Dispatcher { FileMagic = RawRecording.Magic };
            dispatcher.FileOpen(rec.File);
            return dispatcher;
        }

        private static int[] Samples(int channel, long from, long to)
        {
            // Expected samples of [from, to): tick index n starts at from / Tick and runs for (to
            // - from) / Tick ticks, each split into chunk n / ChunkSamples and position n %
            // ChunkSamples; integer division truncates both bounds to whole ticks.
            return Enumerable.Range((int)(from / RawRecording.Tick), (int)((to - from) / RawRecording.Tick))
                             .Select(n => RawRecording.Sample(channel, n / RawRecording.ChunkSamples, n % RawRecording.ChunkSamples)).ToArray();
        }

        [Fact]
        public void StartDispatchesTheRegionOfInterestThenFinishedAndReplayPacesThePackets()
        {
            using var rec = new RawRecording();
            rec.Write();
            var dispatcher = Open(rec);
            var listener = new Listener(dispatcher);

            // Channel 3 is left out of the region, and From lies inside the second chunk, so the
            // first packet starts at 1500 rather than at a chunk border.
            var roi = new DispatcherBase.RegionOfInterest { From = 1500, To = RawRecording.Duration, Channels = new List<int> { 1, 2 } };
            dispatcher.Start(0, new List<Guid> { RawRecording.Analog, RawRecording.Spikes, RawRecording.Cutouts }, new List<DispatcherBase.RegionOfInterest> { roi });
            Assert.True(listener.Finished.Wait(Timeout));

            // analog: channels 1 and 2 from 1500 µs to the end, first packet cut to the region
            Assert.Equal(new long[] { 1500, 2000, 3000, 4000 }, listener.Packets.Select(p => p.From));
            foreach (int ch in new[] { 1, 2 })
            {
                Assert.Equal(Samples(ch, 1500, RawRecording.Duration), listener.Packets.SelectMany(p => p.Data[ch].Data));
            }
            Assert.All(listener.Packets, p => Assert.False(p.Data.ContainsKey(3)));
            // spikes and cutouts at or after 1500 µs
            Assert.Equal(new long[] { 1800, 3300 }, listener.TimeStamps[1]);
            Assert.Equal(new long[] { 1600, 4400 }, listener.TimeStamps[2]);
            Assert.Equal(new long[] { 1800, 3300 }, listener.Segments[1]);
            // every stream ends, then the region, then the recording
            Assert.Equal("NextRecording", listener.Log.First());
            // Start logs NextRecording first and ends with the analog stream's end, then FinishROI
            // and FinishRecording; each of the three streams reports its end once.
            Assert.Equal(new[] { "end " + RawRecording.Analog, "FinishROI", "FinishRecording" }, listener.Log.TakeLast(3));
            Assert.Equal(3, listener.Log.Count(l => l.StartsWith("end ")));

            // The first listener stays subscribed too; only the replay listener's log is checked.
            var replay = new Listener(dispatcher);
            listener.Log.Clear();
            // With ReplayUntilStop false the replay runs once; no region is given, so the whole
            // recording, channel 3 included, comes out after NextROI.
            dispatcher.ReplayUntilStop = false;
            dispatcher.Replay(0, new List<Guid> { RawRecording.Analog });
            Assert.True(replay.Finished.Wait(Timeout));
            Assert.Equal(new[] { "NextRecording", "NextROI", "data 0", "data 1000", "data 2000", "data 3000", "data 4000", "FinishROI", "FinishRecording" }, replay.Log);
            Assert.Equal(Samples(3, 0, RawRecording.Duration), replay.Packets.SelectMany(p => p.Data[3].Data));
            dispatcher.FileClose();
        }

        [Fact]
        public void AnalogDataIsCutToTheEndOfTheRegionOfInterest()
        {
            using var rec = new RawRecording();
            rec.Write();
            var dispatcher = Open(rec);
            var listener = new Listener(dispatcher);

            // ends one tick after a chunk: the sample at 3000 µs lies in the region, as the reader says
            var roi = new DispatcherBase.RegionOfInterest { From = 1500, To = 3100 };
            dispatcher.Start(0, new List<Guid> { RawRecording.Analog }, new List<DispatcherBase.RegionOfInterest> { roi });
            Assert.True(listener.Finished.Wait(Timeout));

            // The last packet is cut to 3000..3100 and flagged Last for every channel.
            Assert.Equal(new long[] { 1500, 2000, 3000 }, listener.Packets.Select(p => p.From));
            Assert.Equal(new long[] { 2000, 3000, 3100 }, listener.Packets.Select(p => p.To));
            foreach (int ch in RawRecording.Channels)
            {
                Assert.Equal(Samples(ch, 1500, 3100), listener.Packets.SelectMany(p => p.Data[ch].Data));
                // GetChannelData over the same range returns the same samples the packets carried.
                Assert.Equal(Samples(ch, 1500, 3100), dispatcher.GetChannelData<int>(0, RawRecording.Analog, ch, 1500, 3100).Single().Value);
                Assert.True(listener.Packets.Last().Data[ch].Last);
            }
            dispatcher.FileClose();
        }

        [Fact]
        public void TimeStampsAndCutoutsEndAtTheEndOfTheRegionOfInterest()
        {
            using var rec = new RawRecording();
            rec.Write();
            var dispatcher = Open(rec);
            var listener = new Listener(dispatcher);

            var roi = new DispatcherBase.RegionOfInterest { From = 1500, To = 3100 };
            dispatcher.Start(0, new List<Guid> { RawRecording.Spikes, RawRecording.Cutouts }, new List<DispatcherBase.RegionOfInterest> { roi });
            Assert.True(listener.Finished.Wait(Timeout));

            // the spikes and cutouts at 3300 and 4400 µs lie after the region; one window each, ending there
            Assert.Equal(new long[] { 1800 }, listener.TimeStamps[1]);
            Assert.Equal(new long[] { 1600 }, listener.TimeStamps[2]);
            Assert.Equal(new long[] { 1800 }, listener.Segments[1]);
            // Each kind arrives in one window that ends at the region's end.
            Assert.Equal(1, listener.Log.Count(l => l == "timestamps"));
            Assert.Equal(1, listener.Log.Count(l => l == "segments"));
            dispatcher.FileClose();
        }

        [Fact]
        public void ReplayStartsOverAfterTheLastRegionUntilStopped()
        {
            using var rec = new RawRecording();
            rec.Write();
            var dispatcher = Open(rec);
            var listener = new Listener(dispatcher);
            listener.OnPacket = packet =>
            {
                // Stop is called from inside the data handler once the seventh packet is stored.
                if (listener.Packets.Count == 7)
                {
                    dispatcher.Stop();
                }
            };

            // ReplayUntilStop is left as it is here; after the packet at 4000 the replay closes
            // the region with FinishROI and starts the next pass with NextROI, until Stop.
            dispatcher.Replay(0, new List<Guid> { RawRecording.Analog });
            Assert.True(listener.Finished.Wait(Timeout));

            // Five packets of the first pass, then two of the second, the last of which triggers
            // Stop.
            Assert.Equal(new long[] { 0, 1000, 2000, 3000, 4000, 0, 1000 }, listener.Packets.Select(p => p.From));
            Assert.Equal(new[] { "FinishROI", "NextROI" }, listener.Log.SkipWhile(l => l != "data 4000").Skip(1).Take(2));
            dispatcher.FileClose();
        }
    }
}
