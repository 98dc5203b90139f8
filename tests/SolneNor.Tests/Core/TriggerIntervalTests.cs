/*
 * Tests of trigger handling over µs timestamps. The start, sweep and toggle interval handlers turn
 * trigger events into WorkingInterval pieces handed out by GetIntervalsUpTo. TriggeredDataQueue
 * cuts buffered packets to an interval. ProgressHandler and TriggeredDataStreamHandler reduce the
 * progress of several streams to one minimum. In an interval, -1 for TriggerStart or TriggerStop
 * means that the piece does not begin or end at a trigger. The start and toggle handlers are
 * initialised with Init before any events are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.Core
{
    public class TriggerIntervalTests
    {
        // (CurrentStart, CurrentStop, TriggerStart, TriggerStop) of each interval
        private static (long, long, long, long)[] Spans(List<WorkingInterval> intervals)
        {
            // Flattens the intervals into tuples so that a whole list can be compared with one
            // Assert.Equal. It cannot take null, which GetIntervalsUpTo can return, so that case
            // is asserted directly.
            return intervals.Select(i => (i.CurrentStart, i.CurrentStop, i.TriggerStart, i.TriggerStop)).ToArray();
        }

        [Fact]
        public void HandlersTurnTriggerEventsIntoWorkingIntervals()
        {
            // start trigger: from the first trigger on everything is one open interval, handed on in pieces
            var start = new StartTriggerIntervalHandler();
            start.Init();
            start.AddTriggerEvent(1000, null);
            // Nothing before the first trigger at 1000 is handed out, so a request up to 500 gives
            // an empty list.
            Assert.Empty(start.GetIntervalsUpTo(500));
            // A request up to 2000 gives the piece 1000..2000, which starts at the trigger and is
            // still open at its end.
            Assert.Equal(new[] { (1000L, 2000L, 1000L, -1L) }, Spans(start.GetIntervalsUpTo(2000)));
            // A second start trigger does not open a new interval; the next piece carries on from
            // 2000, with neither end at a trigger.
            start.AddTriggerEvent(2500, null);
            Assert.Equal(new[] { (2000L, 3000L, -1L, -1L) }, Spans(start.GetIntervalsUpTo(3000)));
            // Asking again up to the same time returns null, not an empty list as before the first
            // trigger.
            Assert.Null(start.GetIntervalsUpTo(3000));

            // sweep trigger: 1 ms before to 2 ms after each trigger (µs timestamps)
            var sweep = new SweepTriggerIntervalHandler(2, 1);
            sweep.AddTriggerEvent(5000, null);
            sweep.AddTriggerEvent(20000, null);
            Assert.Equal(1000, sweep.PreTrigger);
            // Only the first sweep is due by 10000; the trigger at 20000 is held back.
            Assert.Equal(new[] { (4000L, 7000L, 5000L, 7000L) }, Spans(sweep.GetIntervalsUpTo(10000)));
            // Up to 21000 only 19000..21000 of the second sweep is due, and that piece is open at
            // its end.
            Assert.Equal(new[] { (19000L, 21000L, 20000L, -1L) }, Spans(sweep.GetIntervalsUpTo(21000)));
            // The rest, 21000..22000, ends at 20000 + 2000 and has no trigger start of its own.
            Assert.Equal(new[] { (21000L, 22000L, -1L, 22000L) }, Spans(sweep.GetIntervalsUpTo(30000)));

            // toggle trigger: triggers alternately open and close an interval
            var toggle = new ToggleTriggerIntervalHandler();
            toggle.Init();
            toggle.AddTriggerEvent(1000, null);
            toggle.AddTriggerEvent(3000, null);
            toggle.AddTriggerEvent(5000, null);
            // The triggers at 1000 and 3000 open and close one interval; the one at 5000 opens the
            // next, of which only the part up to 6000 is handed out.
            Assert.Equal(new[] { (1000L, 3000L, 1000L, 3000L) }, Spans(toggle.GetIntervalsUpTo(4000)));
            Assert.Equal(new[] { (5000L, 6000L, 5000L, -1L) }, Spans(toggle.GetIntervalsUpTo(6000)));
            toggle.AddTriggerEvent(7000, null);
            // the continued interval has no trigger start of its own
            Assert.Equal(new[] { (6000L, 7000L, -1L, 7000L) }, Spans(toggle.GetIntervalsUpTo(8000)));
        }

        [Fact]
        public void SweepDropsTriggersInsideASweepAndTooEarlyForThePreTrigger()
        {
            var sweep = new SweepTriggerIntervalHandler(2, 1);
            sweep.AddTriggerEvent(500, null);   // 500 µs - 1 ms pre-trigger is before the recording
            sweep.AddTriggerEvent(5000, null);
            sweep.AddTriggerEvent(6000, null);  // inside the sweep 4000..7000
            sweep.AddTriggerEvent(8000, null);

            // The sweep of 8000 begins at 7000, exactly where the first ends, so sweeps that only
            // touch are both kept.
            Assert.Equal(new[] { (4000L, 7000L, 5000L, 7000L), (7000L, 10000L, 8000L, 10000L) }, Spans(sweep.GetIntervalsUpTo(12000)));
        }

        [Fact]
        public void StartTriggerIsFoundOnceWithTheGuidOfItsEvent()
        {
            // The Guid passed with the trigger event is expected back on the interval found.
            var guid = Guid.NewGuid();
            var start = new StartTriggerIntervalHandler();
            start.Init();
            start.AddTriggerEvent(1500, guid);

            // 1000 lies before the trigger at 1500, so nothing is found.
            Assert.Null(start.FindTrigger(1000));
            WorkingInterval found = start.FindTrigger(2000);
            // The interval found runs from the trigger to the requested 2000 and stays open.
            Assert.Equal((1500L, 1500L, 2000L, -1L), (found.TriggerStart, found.CurrentStart, found.CurrentStop, found.TriggerStop));
            Assert.Equal(guid, found.GuidFromEventInfo);
            start.AddTriggerEvent(2500, null);
            // Once a start trigger has been found, a later trigger is not found again.
            Assert.Null(start.FindTrigger(3000));

            // After Reset, a new start trigger can be found without another Init.
            start.Reset();
            start.AddTriggerEvent(3500, null);
            Assert.Equal(3500, start.FindTrigger(4000).TriggerStart);
        }

        [Fact]
        public void TriggeredDataQueueSlicesPacketsToAnInterval()
        {
            InstrumentIdentifier explorer = TestInstruments.Explorer();
            StreamID raw = TestInstruments.Stream(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrode Raw Data");
            StreamID spikes = TestInstruments.Stream(explorer, EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestamps, "Spikes");
            StreamID events = TestInstruments.Stream(explorer, EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, "Events");

            var queue = new TriggeredDataQueue();
            queue.AddStream(raw, 10000m);   // 100 µs per sample
            queue.AddStream(spikes, null);
            queue.AddStream(events, null);
            // samples at 0, 100, ..., 900 µs with the values 10 ... 19
            var chunks = new Dictionary<int, DataChunk<int>> { { 7, new DataChunk<int>(7, 0, false, Enumerable.Range(10, 10).ToArray()) } };
            // The same chunk of channel 7 is sent twice, as the packets 0..1000 and 1000..2000.
            queue.AddData(raw, new DataPacketEventArgs(raw, new RawDataPacket<int>(0, 1000, chunks)));
            queue.AddData(raw, new DataPacketEventArgs(raw, new RawDataPacket<int>(1000, 2000, chunks)));
            // Four spike timestamps in one DataTimeStamp covering 0..1000.
            var spikeTimes = new[] { 100L, 300L, 500L, 900L }.Select(t => new TimeStamp(t, 0)).ToArray();
            queue.AddData(spikes, new SpikeTimestampsEventArgs(spikes, new DataTimeStamp(4, 0, 1000, false, spikeTimes)));
            // Two single events, at 200 and at 650.
            queue.AddData(events, new EventTimestampsEventArgs(events, new DataEvent<int>(1, 200, 0, false, new int[1])));
            queue.AddData(events, new EventTimestampsEventArgs(events, new DataEvent<int>(1, 650, 0, false, new int[1])));

            List<DataEventArgs> slice = queue.GetDataPacketsFromTo(250, 650);

            RawDataPacket<int> packet = slice.OfType<DataPacketEventArgs>().Single().DataPacket;
            // Samples lie on multiples of 100 µs, so 250..650 keeps the samples at 300, 400, 500
            // and 600. To is 700, one step past the last sample, and the values are 10 + t / 100,
            // which gives 13..16.
            Assert.Equal((300L, 700L), (packet.From, packet.To));
            Assert.Equal(new[] { 13, 14, 15, 16 }, packet.Data[7].Data);
            DataTimeStamp spikesInside = slice.OfType<SpikeTimestampsEventArgs>().Single().Timestamp;
            // The spike packet takes the interval's own bounds and keeps only 300 and 500; the
            // spikes at 100 and 900 lie outside.
            Assert.Equal((250L, 650L), (spikesInside.From, spikesInside.To));
            Assert.Equal(new[] { 300L, 500L }, spikesInside.TimeStamps.Select(t => t.Timestamp));
            // an event at the end of the interval belongs to the next one
            Assert.Empty(slice.OfType<EventTimestampsEventArgs>());

            // a packet that is the interval is handed on as it is
            Assert.Single(queue.GetDataPacketsFromTo(1000, 2000).OfType<DataPacketEventArgs>(), a => a.DataPacket.From == 1000 && a.DataPacket.To == 2000);

            // After CatchUp(1000), one of the two raw packets remains, the single spike packet
            // stays and both events are gone.
            queue.CatchUp(1000);
            Assert.Equal(1, queue.GetNumberOfPackets(raw));
            Assert.Equal(1, queue.GetNumberOfPackets(spikes));
            Assert.Equal(0, queue.GetNumberOfPackets(events));
        }

        [Fact]
        public void MinimalProgressOverSeveralInputs()
        {
            InstrumentIdentifier explorer = TestInstruments.Explorer();
            StreamSettings electrodes = TestInstruments.Settings(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes");
            StreamSettings filtered = TestInstruments.Settings(explorer, EnStreamType.Analog, EnStreamSpecificType.FilteredData, "Filtered");
            StreamSettings events = TestInstruments.Settings(explorer, EnStreamType.Timestamps, EnStreamSpecificType.DigitalEvents, "Events");
            // The flag is set on the settings before AddStream; the handler then leaves this
            // stream out of the minimum.
            events.DoesNotSendProgress = true;

            var progress = new ProgressHandler();
            // With no streams added, the minimum is 0.
            Assert.Equal(0, progress.GetMinimalProgress());
            progress.AddStream(electrodes);
            progress.AddStream(filtered);
            progress.AddStream(events);
            progress.SetProgress(new ProgressEventArgs(5000, electrodes.StreamID));
            progress.SetProgress(new ProgressEventArgs(3000, filtered.StreamID));
            progress.SetProgress(new ProgressEventArgs(100, events.StreamID));

            // the event stream sends no progress and does not hold the others back
            Assert.Equal(3000, progress.GetMinimalProgress());
            Assert.True(progress.DoesAnyStreamSendProgress());

            progress.RemoveStream(filtered.StreamID);
            // With the filtered stream removed, only the electrodes count: 5000.
            Assert.Equal(5000, progress.GetMinimalProgress());

            // Once no stream sends progress, the minimum falls back to 0, as with no streams at
            // all.
            progress.UpdateDoesNotSendProgress(electrodes.StreamID, true);
            Assert.False(progress.DoesAnyStreamSendProgress());
            Assert.Equal(0, progress.GetMinimalProgress());

            // StreamsFinished waits for every stream still added, including those that send no
            // progress, so the electrodes alone are not enough.
            progress.SetStreamFinished(electrodes.StreamID);
            Assert.False(progress.StreamsFinished());
            progress.SetStreamFinished(events.StreamID);
            Assert.True(progress.StreamsFinished());
        }

        [Fact]
        public void TwoStreamsOfOneInstrumentAreTwoInputs()
        {
            // two electrode streams of one explorer: same instrument, same types, other Guid
            InstrumentIdentifier explorer = TestInstruments.Explorer();
            StreamSettings first = TestInstruments.Settings(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes A");
            StreamSettings second = TestInstruments.Settings(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes B");
            // Same instrument and types, but built separately, so the StreamIDs differ; a copy
            // still compares equal.
            Assert.False(first.StreamID.Equals(second.StreamID));
            Assert.True(first.StreamID.Equals(first.StreamID.Copy()));

            var progress = new ProgressHandler();
            progress.AddStream(first);
            progress.AddStream(second);
            progress.SetProgress(new ProgressEventArgs(3000, second.StreamID));
            progress.SetProgress(new ProgressEventArgs(7000, first.StreamID));
            // Each stream keeps its own progress, so the minimum is min(7000, 3000) = 3000.
            Assert.Equal(3000, progress.GetMinimalProgress());

            var queue = new TriggeredDataQueue();
            queue.AddStream(first.StreamID, 10000m);
            queue.AddStream(second.StreamID, 10000m);
            // The queue holds streams by StreamID, so two streams of the same instrument and types
            // become two entries.
            Assert.Equal(2, queue.GetStreamIDs().Count);
        }

        [Fact]
        public void TriggeredStreamProgressBeyond35MinutesIsKept()
        {
            InstrumentIdentifier explorer = TestInstruments.Explorer();
            StreamID stream = TestInstruments.Stream(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, "Electrodes");

            var handler = new TriggeredDataStreamHandler();
            handler.AddStream(stream);
            // 50 minutes in µs is more than Int32.MaxValue
            handler.SetProgress(new ProgressEventArgs(3_000_000_000L, stream));
            Assert.Equal(3_000_000_000L, handler.GetMinimalProgress());

            // A start-trigger timestamp below the stream progress lowers the minimum: min(3 000
            // 000 000, 2 500 000 000) = 2 500 000 000.
            handler.LastStartTriggerProgressTimestamp = 2_500_000_000L;
            Assert.Equal(2_500_000_000L, handler.GetMinimalProgress());
        }
    }
}
