/*
 * Replays the explorer's streaming path by hand. A recording with a settings file and a raw data
 * file is written and its settings are reopened. An out-port is built for the first stream, and a
 * Dispatcher's raw-data and stream-finished events are forwarded to that port. A region of
 * interest over the enabled electrodes and the whole duration starts the dispatcher. The test then
 * waits for the Finished state and checks that every sample arrived per channel and that the stop
 * packet came last and only once. The port handlers write to the received dictionary and the log
 * list under a lock on log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.DataInterface;
using Branelor.DataStream;
using Branelor.RawDataFileIO;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using SolneNor.Tests.DataInterface;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Job 1: the Raw Data Explorer streams a recording into the connected instruments. The explorer class itself cannot
    /// load here (RawDataExplorer.OpenFile / DisplaySelectedStreamData / OpenReader / StartRequestingRawData /
    /// HandleDispatcherEvtRawDataInt32 / HandleDispatcherEvtStreamFinished): the test takes the same steps on the
    /// recording's settings file and raw data file, the same dispatcher region and the same out-port calls.
    /// </summary>
    public class RawDataStreamingTests
    {
        [Fact]
        public void AllSamplesOfTheWindowReachTheConnectedInPortThenTheStopPacket()
        {
            using var recording = new SettingsRecording();
            // For each of these channels, the final checks expect the 50 values 100 * channel + i,
            // in order.
            int[] channels = { 3, 4, 5 };
            StreamSettingsPersistent written = SettingsRecording.Settings(SettingsRecording.Mea60(), selectedChannels: channels);
            // the recorder's streams come from an instrument
            written.AllSettings.ForEach(s => s.StreamID.SetSourceInstrument(SolneNor.Tests.Core.TestInstruments.Explorer()));
            // The settings file "rec" and the data file "rec.msrd" share a base name, so both are
            // reached from the path without extension below.
            recording.WriteSettingsFile("rec", written, Guid.NewGuid());
            recording.WriteRawDataFile("rec.msrd");
            string dataFileWithoutExtension = Path.Combine(recording.Folder, "rec");

            // DisplaySelectedStreamData: the settings file and the selected stream
            var handler = new SettingsFileHandler(recording.Folder, string.Empty);
            Assert.True(handler.OpenSettingsFile(dataFileWithoutExtension, out StreamSettingsPersistent persistent).IsOK());
            // Only the first stream is used; its StreamID is the filter for the dispatcher events
            // further down.
            SampledDataStreamSettings selected = persistent.GetSampledDataStreamSettings(persistent.AllSettings[0].StreamID);
            var ports = new ConnectionPorts();
            ports.AddDataOutPort(null, EnPortMultiplicity.Multiple, selected);
            // The port was added under the stream's settings and is looked up again by its stream
            // type.
            DataOutPort outPort = ports.GetDataOutPort(selected.StreamID.StreamType);
            // The data file name comes from the reopened settings, not from the name written
            // above, just as the explorer gets it.
            string dataFile = Path.Combine(recording.Folder, persistent.GetDataFileName(dataFileWithoutExtension, null, null));

            // what a connected instrument receives
            var received = new Dictionary<int, List<int>>();
            var log = new List<string>();
            outPort.EvtData += args =>
            {
                lock (log)
                {
                    log.Add("data");
                    // Each packet maps channel IDs to chunks; the samples are appended per channel
                    // in arrival order, so the ordered checks at the end rely on that order.
                    foreach (var chunk in ((DataPacketEventArgs)args).DataPacket.Data)
                    {
                        (received.TryGetValue(chunk.Key, out var l) ? l : received[chunk.Key] = new List<int>()).AddRange(chunk.Value.Data);
                    }
                }
            };
            // Stop entries carry the stream Guid so the final check can match it against the
            // recording's stream.
            outPort.EvtStopPacket += args => { lock (log) { log.Add("stop " + args.StreamID.Guid); } };

            // OpenReader: the dispatcher; its handlers send on the out-port
            var dispatcher = new Dispatcher { FileMagic = "SOLNENOR_SUITE" };
            var finished = new ManualResetEventSlim();
            dispatcher.EvtRawDataInt32 += (guid, packet) =>
            {
                // Events for other streams in the file are dropped, so only the selected stream
                // reaches the port.
                if (guid == selected.StreamID.Guid)
                {
                    outPort.SendEvtNewData(new DataPacketEventArgs(selected.StreamID, packet));
                }
            };
            dispatcher.EvtStreamFinished += guid =>
            {
                if (guid == selected.StreamID.Guid)
                {
                    outPort.SendEvtStopPacket(new StopPacketEventsArgs(selected.StreamID));
                }
            };
            dispatcher.EvtState += (sender, e) =>
            {
                if (e.State == DispatcherBase.enState.Finished)
                {
                    // The test thread blocks on this event instead of polling for the end.
                    finished.Set();
                }
            };
            // FileOpen has to come before RecordingHeader is read below.
            dispatcher.FileOpen(dataFile);

            // StartRequestingRawData: the enabled electrodes of the array over the whole recording
            List<int> selectedElectrodes = selected.MeaLayout.GetHardwareIDsForArray(0)
                .Where(id => selected.ChannelStateMap.ChannelIDs.TryGetValue(id, out var state) && state == ChannelStateMap.EnChannelState.Enabled).ToList();
            // From 0 to the first recording's Duration requests the whole recording.
            var roi = new DispatcherBase.RegionOfInterest { From = 0, To = dispatcher.RecordingHeader.Values.First().Duration, Channels = selectedElectrodes };
            dispatcher.Start(dispatcher.RecordingHeader.Values.First().RecordingID, selected.StreamID.Guid, new List<DispatcherBase.RegionOfInterest> { roi });

            // Waits at most 10 seconds; on a timeout Wait returns false and the test fails instead
            // of hanging.
            Assert.True(finished.Wait(10000));
            dispatcher.Stop();
            // Confirms that the selection yields exactly channels 3, 4 and 5 once sorted.
            Assert.Equal(channels, selectedElectrodes.OrderBy(id => id));
            foreach (int ch in channels)
            {
                // For example, channel 4 must receive 400, 401, … 449 in this order.
                Assert.Equal(Enumerable.Range(0, 50).Select(i => 100 * ch + i), received[ch]);
            }
            // No channel beyond the three selected ones may appear.
            Assert.Equal(new[] { 3, 4, 5 }, received.Keys.OrderBy(k => k));
            lock (log)
            {
                Assert.Equal("stop " + SettingsRecording.Electrodes, log.Last());
                // Exactly one stop packet, and the line above shows it came after all data.
                Assert.Equal(1, log.Count(e => e.StartsWith("stop")));
            }
        }
    }
}
