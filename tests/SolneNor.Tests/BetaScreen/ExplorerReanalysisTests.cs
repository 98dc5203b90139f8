/*
 * A recorded experiment is replayed through ControlExplorer. A log is written into a temporary
 * folder, and a timeline of experiment events is built for headstage 0. Both the recording path,
 * which lies in the same folder, and the log's GUID are passed to UpdateExperimentData. Electrode
 * packets are then fed in between StartDataProcessing and StopDataProcessing. The test checks
 * per-measurement spike counts and means, and the Excel export, which is read back with ClosedXML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using ClosedXML.Excel;
using global::BetaScreen;
using NorneMex.Core.Instruments.Accessories;
using Xunit;
using Event = global::BetaScreen.EventDefinitions.enExperimentEvent;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 5: a recorded experiment is analysed again. The explorer hands the recorded experiment events
    /// (BetaScreenInstrumentBase.HandleExplorerEventDataFromFile) to ControlExplorer.UpdateExperimentData, which
    /// finds the experiment log (.bsl) of the recording, takes the cycles from the events and the marker times;
    /// the data packets (HandleExplorerDataPacket / DoContinuousWork) are analysed per measurement phase.
    /// </summary>
    public class ExplorerReanalysisTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, and Dispose removes it.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "BetaScreenExplorer_" + Guid.NewGuid().ToString("N"));

        public ExplorerReanalysisTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>The events of an experiment of two cycles on headstage 0, as the experimenter sent them.</summary>
        private static EventBundlesFromFileEventArgs Events(string filePath, Guid logGuid)
        {
            // There are two cycles of 10 s each: apply lasts 1 s, wash-in 2 s and measurement 7 s.
            // A marker falls at 15 s, inside the second measurement.
            var timeStamps = new List<(Event, long)>
            {
                (Event.ExperimentStart, 0), (Event.CycleStart, 0), (Event.ApplyStart, 0), (Event.ApplyStop, 1000000),
                (Event.WashInStart, 1000000), (Event.WashInStop, 3000000), (Event.MeasurementStart, 3000000), (Event.MeasurementStop, 10000000),
                (Event.CycleStop, 10000000), (Event.CycleStart, 10000000), (Event.ApplyStart, 10000000), (Event.ApplyStop, 11000000),
                (Event.WashInStart, 11000000), (Event.WashInStop, 13000000), (Event.MeasurementStart, 13000000), (Event.Marker, 15000000),
                (Event.MeasurementStop, 20000000), (Event.CycleStop, 20000000), (Event.ExperimentStop, 20000000),
            };
            var info = new InfoStreamEvent();
            // One event entity is declared for each event type except Undefined, with the IDs of
            // headstage 0.
            foreach (Event experimentEvent in Enum.GetValues(typeof(Event)).Cast<Event>().Where(e => e != Event.Undefined))
            {
                info.Entities.Add(new InfoEvent { ID = EventDefinitions.GetEventID(0, experimentEvent) });
            }

            // Each event gets its ID for headstage 0 and its timestamp. The boolean argument is
            // true only for ExperimentStop.
            var events = timeStamps.Select(t => new DataEvent<int>(EventDefinitions.GetEventID(0, t.Item1), t.Item2, 0, t.Item1 == Event.ExperimentStop, new int[0])).ToList();
            // One bundle holds all events under key 0. The file path and the log GUID go with it,
            // so the explorer can look for the log beside the recording.
            return new EventBundlesFromFileEventArgs(filePath, logGuid, new List<EventBundle> { new EventBundle(info, 0, new Dictionary<int, List<DataEvent<int>>> { { 0, events } }) });
        }

        [Fact]
        public void ARecordedExperimentIsAnalysedPerCycleFromItsEventsAndLog()
        {
            // the log the experimenter wrote beside the recording
            var experimentLog = new ExperimentLog(new SettingsExperiment(0), true);
            experimentLog.Reset();
            experimentLog.TestSeries.Add(0, new PropertyCompound { Index = 0, Compound = "Glucose", Dose = 0 });
            experimentLog.TestSeries.Add(1, new PropertyCompound { Index = 1, Compound = "Glucose", Dose = 1000 });
            // The marker is written with zero times, but its time is taken from the Marker event
            // at 15000000, as asserted below.
            experimentLog.Markers.Add(0, new PropertyMarker(0, 0, 0, 0) { Title = "pump" });
            // The log is written into the folder of the recording path given at
            // UpdateExperimentData, so it can be found beside the recording.
            experimentLog.WriteXml(Path.Combine(directory, "recording Beta-Screen Log"));

            var explorer = new ControlExplorer(0);
            explorer.SetInputStreamInfo(Signals.StreamInfo(5, 6));
            explorer.SetElectrodes(Signals.Electrodes(5, 6));
            explorer.UpdateExperimentData(Events(Path.Combine(directory, "recording.bdf"), experimentLog.GUID));

            ExperimentLog fromFile = explorer.ExperimentLogFromFile;
            Assert.Equal(new[] { "Glucose", "Glucose" }, fromFile.TestSeries.Values.Select(c => c.Compound));
            // The intervals come from the MeasurementStart and MeasurementStop events: 3 s to 10 s
            // and 13 s to 20 s.
            Assert.Equal(new[] { (3000000L, 10000000L), (13000000L, 20000000L) }, fromFile.GetMeasurementIntervals().Select(i => (i.From, i.To)));
            Assert.Equal(15000000, fromFile.Markers[0].TimeStampDacq);

            // spikes in the wash-in phase (2 s) are outside the measurements
            var data = new Dictionary<int, int[]>
            {
                { 5, Signals.Make(21000000, new long[] { 2000000, 4000000, 5000000, 6000000, 14000000, 15000000, 16000000, 17000000, 18000000 }, 31) },
                { 6, Signals.Make(21000000, new long[] { 2000000, 4500000, 14500000 }, 32) },
            };
            // Packets are accepted only between StartDataProcessing and StopDataProcessing, and
            // the per-measurement results are read after the stop.
            explorer.StartDataProcessing();
            foreach (RawDataPacket<int> packet in Signals.Packets(data))
            {
                explorer.AddElectrodeData(packet);
            }

            explorer.StopDataProcessing();

            var results = explorer.Analyzer.Results;
            Assert.Equal(2, results.MetaPerMeasurement.Count);
            // For channel 5, the spike at 2 s falls in wash-in (1 s to 3 s) and is left out. The
            // spikes at 4 s, 5 s and 6 s give 3, and those from 14 s to 18 s give 5. For channel
            // 6, the spikes at 4.5 s and 14.5 s give 1 in each measurement.
            Assert.Equal((3, 5), (results.Channels[5].SpikeCountPerMeasurement[0], results.Channels[5].SpikeCountPerMeasurement[1]));
            Assert.Equal((1, 1), (results.Channels[6].SpikeCountPerMeasurement[0], results.Channels[6].SpikeCountPerMeasurement[1]));
            // The means across the two channels are (3 + 1) / 2 = 2 and (5 + 1) / 2 = 3.
            Assert.Equal((2d, 3d), (results.MetaPerMeasurement[0].SpikeCount.Mean, results.MetaPerMeasurement[1].SpikeCount.Mean));

            string exportPath = Path.Combine(directory, "results");
            // The path has no extension, and Export.ExcelExtension is appended to it when the
            // workbook is written.
            Assert.True(explorer.ExportToExcel(exportPath));
            using (var workbook = new XLWorkbook(exportPath + Export.ExcelExtension))
            {
                // The Log sheet carries the marker title "pump" from the .bsl log found beside the
                // recording.
                Assert.Contains(workbook.Worksheet("Log").CellsUsed(), cell => cell.GetString() == "pump");
            }
        }
    }
}
