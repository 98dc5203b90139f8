/*
 * Each test works in a new temporary folder. The constructor creates that folder and Dispose
 * deletes it with everything in it. A log filled with compounds, a marker, hardware data and
 * settings is written as XML and then read into a second, empty log that finds it by the recording
 * GUID. Another .bsl file lies beside it, so the test also checks that the match is made on the
 * GUID. The instrument settings are round-tripped separately through GetXmlString and
 * FromXmlString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using global::BetaScreen;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 7: the experiment log (.bsl) is written beside the recording and found again by the GUID of the
    /// recording; the instrument settings (each well's experiment settings) are saved as XML and read back.
    /// </summary>
    public class ExperimentLogTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name keeps folders from clashing between test instances, since
        /// xUnit creates one instance per test.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "BetaScreenLog_" + Guid.NewGuid().ToString("N"));

        public ExperimentLogTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// One or more values are set in every section (flow, series, lab book, spike detector,
        /// burst analyzer, statistics, temperature), and the read-back checks compare each of them.
        /// </summary>
        private static SettingsExperiment Settings(int id)
        {
            var settings = new SettingsExperiment(id);
            settings.ExperimentFlow.ExperimentMode = PropertyExperimentFlow.enExperimentMode.Manual;
            settings.ExperimentFlow.PredefinedWashInDuration = 120;
            settings.SetPredefinedSeries(new Dictionary<int, long> { { 0, 0 }, { 1, 300 }, { 2, 3000 } }, "Tolbutamide");
            settings.LabBook.Project = "Islets";
            settings.LabBook.Notes = "second plate";
            settings.Analysis.SpikeDetector.StdDevFactor = 650;
            settings.Analysis.BurstAnalyzer.MinNumberOfSpikesInBurst = 7;
            settings.Analysis.Statistics.DefaultRoiSize = 30000000;
            settings.TemperatureControl.TargetTemperature = 37.5;
            return settings;
        }

        [Fact]
        public void TheLogIsWrittenAndFoundAgainByTheGuidOfTheRecording()
        {
            var log = new ExperimentLog(Settings(0), true);
            log.Reset();
            log.DateTimeStart = new DateTime(2026, 3, 4, 15, 6, 7);
            log.Duration = TimeSpan.FromSeconds(3725);
            log.TestSeries.Add(0, new PropertyCompound { Index = 0, Compound = "Glucose", Dose = 0, Notes = "baseline" });
            log.TestSeries.Add(1, new PropertyCompound { Index = 1, Compound = "Glucose", Dose = 1000 });
            log.Markers.Add(0, new PropertyMarker(0, 0, 5000000, 5000000) { Title = "wash", Note = "pump on" });
            log.HardwareInfo.DeviceName = "MEA2100-Beta";
            log.HardwareInfo.FirmwareVersions.Add("FPGA", "1.2.3");
            // This second log carries a different GUID in the same folder. The scan must compare
            // GUIDs rather than take the first .bsl file it meets.
            File.WriteAllText(Path.Combine(directory, "other.bsl"), "<ExperimentLog Version=\"5\"><GUID>" + Guid.NewGuid() + "</GUID></ExperimentLog>");

            // The name is given without an extension, and WriteXml adds .bsl, as the path read
            // back below shows.
            Assert.True(log.WriteXml(Path.Combine(directory, "2026-03-04_15-06-07 Beta-Screen Log")));

            // The reader starts from settings with ID -1, so every experiment setting asserted
            // below must come from the file.
            var read = new ExperimentLog(new SettingsExperiment(-1), true);
            Assert.True(read.ScanAndReadIfFound(directory, log.GUID));
            Assert.Equal(Path.Combine(directory, "2026-03-04_15-06-07 Beta-Screen Log.bsl"), read.Path);
            Assert.Equal((log.DateTimeStart, log.Duration), (read.DateTimeStart, read.Duration));
            // Compound 1 was given no Notes, and its notes come back as an empty string.
            Assert.Equal(new[] { (0, "Glucose", 0L, "baseline"), (1, "Glucose", 1000L, "") }, read.TestSeries.Values.Select(c => (c.Index, c.Compound, c.Dose, c.Notes)));
            Assert.Equal(("wash", "pump on"), (read.Markers[0].Title, read.Markers[0].Note));
            Assert.Equal("MEA2100-Beta", read.HardwareInfo.DeviceName);
            Assert.Equal("1.2.3", read.HardwareInfo.FirmwareVersions["FPGA"]);

            // The log carries a full copy of the writer's experiment settings, which has been read
            // back from the XML.
            SettingsExperiment settings = read.ExperimentSettings;
            Assert.Equal(PropertyExperimentFlow.enExperimentMode.Manual, settings.ExperimentFlow.ExperimentMode);
            Assert.Equal(120, settings.ExperimentFlow.PredefinedWashInDuration);
            Assert.Equal(new[] { 0L, 300L, 3000L }, settings.PredefinedSeries.Values.Select(c => c.Dose));
            Assert.Equal(("Islets", "second plate"), (settings.LabBook.Project, settings.LabBook.Notes));
            Assert.Equal(650, settings.Analysis.SpikeDetector.StdDevFactor);
            Assert.Equal(7, settings.Analysis.BurstAnalyzer.MinNumberOfSpikesInBurst);
            Assert.Equal(30000000, settings.Analysis.Statistics.DefaultRoiSize);
            Assert.Equal(37.5, settings.TemperatureControl.TargetTemperature);
        }

        [Fact]
        public void ALogOfAnotherRecordingIsNotRead()
        {
            var log = new ExperimentLog(Settings(0), true);
            log.Reset();
            // A log with a GUID of its own is written, so the folder is not empty when the scan
            // for an unknown GUID runs.
            log.WriteXml(Path.Combine(directory, "log"));

            var read = new ExperimentLog(new SettingsExperiment(-1), true);

            Assert.False(read.ScanAndReadIfFound(directory, Guid.NewGuid()));
            // When nothing matches, Path stays null.
            Assert.Null(read.Path);
        }

        [Fact]
        public void TheInstrumentSettingsAreSavedAndReadBack()
        {
            // Wells 0 and 3 leave a gap on purpose, so the dictionary keys must survive the round
            // trip exactly as they were.
            var settings = new SettingsBetaScreen { UserDefinedName = "Plate 7", IsInstrumentWindowOpen = true };
            settings.ExperimentSettings.Add(0, Settings(0));
            settings.ExperimentSettings.Add(3, new SettingsExperiment(3));

            // FromXmlString returns a result with IsOK and Message, and hands back the parsed
            // settings through the out parameter.
            var result = SettingsBetaScreen.FromXmlString(settings.GetXmlString(), out SettingsBetaScreen read);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal(("Plate 7", true), (read.UserDefinedName, read.IsInstrumentWindowOpen));
            Assert.Equal(new[] { 0, 3 }, read.ExperimentSettings.Keys);
            Assert.Equal("Islets", read.ExperimentSettings[0].LabBook.Project);
            Assert.Equal(PropertyExperimentFlow.enExperimentMode.Manual, read.ExperimentSettings[0].ExperimentFlow.ExperimentMode);
            // Well 3 was saved from a new SettingsExperiment, and its mode comes back as
            // Predefined.
            Assert.Equal(PropertyExperimentFlow.enExperimentMode.Predefined, read.ExperimentSettings[3].ExperimentFlow.ExperimentMode);
            // The temperature control's ID matches the ID passed to the SettingsExperiment
            // constructor.
            Assert.Equal(3, read.ExperimentSettings[3].TemperatureControl.ID);
        }
    }
}
