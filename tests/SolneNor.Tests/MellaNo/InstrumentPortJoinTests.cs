using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataInterface;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using SolneNor.Tests.DataInterface;
using Xunit;

namespace SolneNor.Tests.MellaNo
{
    /// <summary>
    /// The first step of every job as the analyzer runs it: InstrumentControl.ConnectPorts asks the instrument's in-port
    /// (Port.CanConnectToOutPort) whether it takes the sender's out-port, and the instrument finds its ports under the names
    /// MellaNo looks them up by. The port types are the ones the explorers (005) and the CommonInstruments bases (004) declare.
    /// </summary>
    public class InstrumentPortJoinTests
    {
        /// <summary>
        /// Registers one Multiple out-port and fetches it back by its type and specific type, so
        /// the port under test is the one the registry hands out.
        /// </summary>
        private static DataOutPort OutPort(EnStreamType type, EnStreamSpecificType specificType)
        {
            var ports = new ConnectionPorts();
            ports.AddDataOutPort(null, EnPortMultiplicity.Multiple, new StreamSettings(type, specificType, "out", false));
            return ports.GetDataOutPort(type, specificType);
        }

        /// <summary>
        /// The in-port is Single, as an instrument's data input is. It is later fetched by stream
        /// type alone.
        /// </summary>
        private static ConnectionPorts InPorts(EnStreamType type, EnStreamSpecificType specificType)
        {
            var ports = new ConnectionPorts();
            ports.AddDataInPort(null, EnPortMultiplicity.Single, new StreamSettings(type, specificType, "in", false));
            return ports;
        }

        private static void Takes(EnStreamType inType, EnStreamSpecificType inSpecificType, EnStreamType outType, EnStreamSpecificType outSpecificType)
        {
            // The in-port is found by its stream type only, so its specific type takes part only
            // in CanConnectToOutPort.
            var result = InPorts(inType, inSpecificType).GetDataInPort(inType).CanConnectToOutPort(OutPort(outType, outSpecificType));
            // The failure message names both sides, so a failing pair in the loops below can be
            // told apart.
            Assert.True(result.IsOK(), $"{inType}/{inSpecificType} <- {outType}/{outSpecificType}: {result.Message}");
        }

        [Fact]
        public void EachInstrumentsInPortTakesWhatItsSendersOffer()
        {
            // senders: RawDataExplorer's electrode stream (DlgOpenFileViewModel), FilterInstrumentBase, CrossChannelInstrumentBase,
            // SpikeDetectorBase, SpikeExplorer, SweepExplorer
            var rawData = (EnStreamType.Analog, EnStreamSpecificType.ElectrodeRaw);
            // The in-port types below differ from these sender types, so CanConnectToOutPort must
            // accept kinds that are not literally equal.
            var filtered = (EnStreamType.AnalogData, EnStreamSpecificType.FilteredData);
            var crossChannel = (EnStreamType.Sampled, EnStreamSpecificType.Sampled_XC);
            var detectorTimestamps = (EnStreamType.TimeStamp, EnStreamSpecificType.IntegerTimeStamp);
            var detectorCutouts = (EnStreamType.Segment, EnStreamSpecificType.IntegerSegment);
            var explorerTimestamps = (EnStreamType.Timestamps, EnStreamSpecificType.SpikeTimestampStream);
            var explorerCutouts = (EnStreamType.Sampled16BitData, EnStreamSpecificType.CutoutStream);
            var sweeps = (EnStreamType.StreamDFx, EnStreamSpecificType.FloatingPointSegment);
            // the spike cutouts and sweeps of a recording (015), on the SpikeExplorer's and SweepExplorer's out-ports
            var fileCutouts = (EnStreamType.SpikeCutouts, EnStreamSpecificType.SpikeCutouts);
            var fileSweeps = (EnStreamType.StimSpikeCutouts, EnStreamSpecificType.StimSpikeCutouts);

            // filter, spike detector, cross-channel instrument
            foreach (var sender in new[] { rawData, filtered, crossChannel })
            {
                // Every sender must be taken by both in-port kinds the three instruments declare.
                Takes(EnStreamType.AnalogData, EnStreamSpecificType.Sampled_Voltage, sender.Item1, sender.Item2);
                Takes(EnStreamType.Analog, EnStreamSpecificType.Analog, sender.Item1, sender.Item2);
            }
            // The cross-channel instrument's Sampled in-port must take raw and filtered electrode
            // data.
            Takes(EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage, rawData.Item1, rawData.Item2);
            Takes(EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage, filtered.Item1, filtered.Item2);

            // spike analyzer, burst analyzer, spike sorter, sweep analyzer
            foreach (var sender in new[] { detectorTimestamps, explorerTimestamps })
            {
                // Detector and explorer timestamps use different type pairs and must both reach
                // both analyzer in-port kinds.
                Takes(EnStreamType.Timestamps, EnStreamSpecificType.DigitalEventData, sender.Item1, sender.Item2);
                Takes(EnStreamType.Timestamps, EnStreamSpecificType.Spike, sender.Item1, sender.Item2);
            }
            // The same cutout in-port must take the detector's, the explorer's and a recording's
            // cutouts.
            Takes(EnStreamType.SPIKE_CUT_OUT, EnStreamSpecificType.DataSpikeContainerDescriptor, detectorCutouts.Item1, detectorCutouts.Item2);
            Takes(EnStreamType.SPIKE_CUT_OUT, EnStreamSpecificType.DataSpikeContainerDescriptor, explorerCutouts.Item1, explorerCutouts.Item2);
            Takes(EnStreamType.SPIKE_CUT_OUT, EnStreamSpecificType.DataSpikeContainerDescriptor, fileCutouts.Item1, fileCutouts.Item2);
            Takes(EnStreamType.Sweep, EnStreamSpecificType.Sweeps, sweeps.Item1, sweeps.Item2);
            Takes(EnStreamType.Sweep, EnStreamSpecificType.Sweeps, fileSweeps.Item1, fileSweeps.Item2);

            // spike timestamps are not electrode data
            Assert.False(InPorts(EnStreamType.Analog, EnStreamSpecificType.Analog).GetDataInPort(EnStreamType.Analog)
                .CanConnectToOutPort(OutPort(detectorTimestamps.Item1, detectorTimestamps.Item2)).IsOK());
        }

        [Fact]
        public void TheStreamsOfARecordingMeetTheInstrumentsInPorts()
        {
            // a recording as 015's settings file and 020's Writer leave it: electrode raw data and spike timestamps
            using var recording = new SettingsRecording();
            StreamSettingsPersistent written = SettingsRecording.Settings(SettingsRecording.Mea60());
            // The source instrument is set on every stream before the settings file is written,
            // because the file is written from these settings.
            written.AllSettings.ForEach(s => s.StreamID.SetSourceInstrument(SolneNor.Tests.Core.TestInstruments.Explorer()));
            // A fresh Guid for each run.
            string settingsFile = recording.WriteSettingsFile("rec", written, Guid.NewGuid());
            // The raw data file shares the base name "rec" with the settings file.
            recording.WriteRawDataFile("rec.msrd");

            // RawDataExplorerViewModel.SetDataFileToOpen (-f): the electrode stream of the file, picked as AnalogData
            Assert.True(SettingsFileInfo.GetSettingsFileInfoForFileList(settingsFile, string.Empty, out SettingsFileInfo info).IsOK());
            Assert.True(info.HasElectrodeRawData);
            // Single throws unless the file lists exactly one AnalogData stream.
            StreamID selectedStreamID = info.StreamIDs.Single(id => id.SpecificType == EnStreamSpecificType.AnalogData);

            // RawDataExplorer.DisplaySelectedStreamData / InitDataOutPort: the out-port carries the file's stream settings
            Assert.True(new SettingsFileHandler(recording.Folder, string.Empty).OpenSettingsFile(Path.Combine(recording.Folder, "rec"), out StreamSettingsPersistent persistent).IsOK());
            var explorer = new ConnectionPorts();
            // The out-port carries the stream settings read from the file, not settings built
            // here.
            explorer.AddDataOutPort(null, EnPortMultiplicity.Multiple, persistent.GetSampledDataStreamSettings(selectedStreamID));
            // it sends on the port it finds as Hardware; the port it had before the file (Hardware/SingleChannel) is the same kind
            DataOutPort electrodes = explorer.GetDataOutPort(EnStreamType.Hardware, EnStreamSpecificType.SingleChannel);
            // SpikeExplorer.DisplaySelectedStreamData: the file's spike timestamps, on the port it finds as Timestamps
            var spikeExplorer = new ConnectionPorts();
            spikeExplorer.AddDataOutPort(null, EnPortMultiplicity.Multiple, persistent.GetTimestampSettings()[0]);
            DataOutPort spikes = spikeExplorer.GetDataOutPort(EnStreamType.Timestamps);
            // The Guid shows that the port carries the file's electrode stream rather than a
            // default.
            Assert.Equal(SettingsRecording.Electrodes, electrodes.OutPortStreamSettings.StreamID.Guid);

            // filter, spike detector, cross-channel instrument take the electrodes, refuse the spike timestamps
            foreach (var inPort in new[] { (EnStreamType.AnalogData, EnStreamSpecificType.Sampled_Voltage), (EnStreamType.Analog, EnStreamSpecificType.Analog), (EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage) })
            {
                // Takes builds a new out-port from the type pair only, so just the types of the
                // file's stream are checked here.
                Takes(inPort.Item1, inPort.Item2, electrodes.ID.StreamType, electrodes.ID.StreamSpecificType);
                // The refusal is checked against the explorer's actual spike port.
                Assert.False(InPorts(inPort.Item1, inPort.Item2).GetDataInPort(inPort.Item1).CanConnectToOutPort(spikes).IsOK());
            }
            // spike and burst analyzer take the spike timestamps
            Takes(EnStreamType.Timestamps, EnStreamSpecificType.DigitalEventData, spikes.ID.StreamType, spikes.ID.StreamSpecificType);
            Takes(EnStreamType.Timestamps, EnStreamSpecificType.Spike, spikes.ID.StreamType, spikes.ID.StreamSpecificType);

            // RecorderBase: the continuous in-port takes the explorer's streams and what the instruments send
            var recorder = new ConnectionPorts();
            // The continuous in-port is GenericContinuous/DontCare.
            recorder.AddContinuousDataInPort(null, EnPortMultiplicity.Multiple, new List<StreamSettings> { new StreamSettings(EnStreamType.GenericContinuous, EnStreamSpecificType.DontCare, "Recorded Data", true) });
            foreach (DataOutPort outPort in new[] { electrodes, spikes, OutPort(EnStreamType.Segment, EnStreamSpecificType.IntegerSegment), OutPort(EnStreamType.Sampled, EnStreamSpecificType.Sampled_XC) })
            {
                // Each out-port is looked up by its own type pair and must find the recorder's one
                // continuous in-port and be accepted by it.
                Assert.True(recorder.GetDataInPort(outPort.ID.StreamType, outPort.ID.StreamSpecificType).CanConnectToOutPort(outPort).IsOK());
            }
        }

        [Fact]
        public void MellaNoFindsThePortsTheBasesAdd()
        {
            // SpikeDetectorBase.InitializeStreams; OfflineSpikeDetector looks them up as EnRawData, EnSpikeSweeps, EnSpikeTimestamps
            var detector = InPorts(EnStreamType.Analog, EnStreamSpecificType.Analog);
            // Added after the in-port, as InitializeStreams adds them. The in-port and both
            // out-ports must then be found under the lookup names.
            detector.AddDataOutPort(null, EnPortMultiplicity.Multiple, new StreamSettings(EnStreamType.Segment, EnStreamSpecificType.IntegerSegment, "Spike Data", true));
            detector.AddDataOutPort(null, EnPortMultiplicity.Multiple, new StreamSettings(EnStreamType.TimeStamp, EnStreamSpecificType.IntegerTimeStamp, "Spike Timestamps", true));
            Assert.NotNull(detector.GetDataInPort(EnStreamType.EnRawData));
            Assert.Equal(EnStreamSpecificType.IntegerSegment, detector.GetDataOutPort(EnStreamType.EnSpikeSweeps).ID.StreamSpecificType);
            Assert.Equal(EnStreamSpecificType.IntegerTimeStamp, detector.GetDataOutPort(EnStreamType.EnSpikeTimestamps).ID.StreamSpecificType);

            // CrossChannelInstrumentBase.InitializeStreams; OfflineCrossChannelInstrument looks them up as Electrode
            var crossChannel = InPorts(EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage);
            crossChannel.AddDataOutPort(null, EnPortMultiplicity.Multiple, new StreamSettings(EnStreamType.Sampled, EnStreamSpecificType.Sampled_XC, "Cross-Channel Data", true));
            // Electrode finds the Sampled in-port as well as the Sampled_XC out-port.
            Assert.NotNull(crossChannel.GetDataInPort(EnStreamType.Electrode));
            Assert.NotNull(crossChannel.GetDataOutPort(EnStreamType.Electrode));

            // SpikeAnalyzerBase; OfflineSpikeAnalyzer looks its in-port up as TimeStamp
            Assert.NotNull(InPorts(EnStreamType.Timestamps, EnStreamSpecificType.DigitalEventData).GetDataInPort(EnStreamType.TimeStamp));
        }
    }
}
