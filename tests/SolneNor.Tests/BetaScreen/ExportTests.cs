/*
 * Tests the Excel export end to end. A small analysis of one electrode and an experiment log are
 * written to a temporary workbook through Export.ExportToExcel, then read back with ClosedXML to
 * check the sheet names, their order and chosen cells. Each test instance keeps its own path
 * without extension, and Export.ExcelExtension is appended both when reading and in Dispose. The
 * tests therefore expect the export to add the extension itself. The last test checks only the
 * file name that ControlBase builds from a timestamp and a headstage name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using global::BetaScreen;
using global::BetaScreen.Analysis;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 6: the results, the log, the settings and the hardware and software info are exported to an Excel
    /// workbook (.xlsx, written through the XlsIO stand-in) whose sheets read back.
    /// </summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) gives each test instance its own
        /// file, because xUnit creates a new instance for every test.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "BetaScreenExport_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // File.Delete raises no error when the file is missing, which is the case after the
            // file-name test, since it writes nothing.
            File.Delete(path + Export.ExcelExtension);
        }

        /// <summary>Analyzes one electrode (hardware ID 5) with one burst of 12 spikes in the interval 1 s .. 20 s.</summary>
        private static Analyzer Analyze()
        {
            // Traced: 25,000,000 µs at a 1 ms tick gives 25,000 samples, and the burst puts spikes
            // at 5 s, 5.5 s up to 10.5 s. The extra spike at 15 s brings the total to 13, and seed
            // 21 fixes the noise so every run sees the same data.
            return Signals.Analyze(new Dictionary<int, int[]> { { 5, Signals.Make(25000000, Signals.Burst(5000000, 12, 500000).Concat(new long[] { 15000000 }), 21) } }, 20000000);
        }

        [Fact]
        public void ExportToExcelWritesAWorkbookWhoseSheetsReadBack()
        {
            Analyzer analyzer = Analyze();
            var log = new ExperimentLog(new SettingsExperiment(0), false);
            log.Reset();
            // The electrode named E5 with hardware ID 5 is what the Results header shows as
            // "E5_5".
            log.HardwareInfo.HeadstageInfo.Electrodes.Add(5, Signals.Electrodes(5)[0]);
            log.TestSeries.Add(0, new PropertyCompound { Index = 0, Compound = "Glucose", Dose = 1000 });
            log.ExperimentSettings.LabBook.Project = "Islets";

            Assert.True(Export.ExportToExcel(analyzer.Results, new List<Interval>(analyzer.ROIs), log, path));

            using (var workbook = new XLWorkbook(path + Export.ExcelExtension))
            {
                // With the default configuration all nine sheets are written, and the assertion
                // also pins their order.
                Assert.Equal(
                    new[] { "Spikes", "Bursts", "Results", "Results Meta", "Log", "Settings", "Lab Book", "Hardware", "Software" },
                    workbook.Worksheets.Select(w => w.Name));

                IXLWorksheet results = workbook.Worksheet("Results");
                Assert.Equal("E5_5 Spike Count", results.Cell(1, 4).GetString());
                // Row 2 is measurement 0, given to the analyzer as 1,000,000 .. 20,000,000 µs and
                // written in seconds.
                Assert.Equal((0d, 1d, 20d), (results.Cell(2, 1).GetDouble(), results.Cell(2, 2).GetDouble(), results.Cell(2, 3).GetDouble()));
                // 13 is the 12 burst spikes plus the lone one at 15 s.
                Assert.Equal(13, results.Cell(2, 4).GetDouble());           // spikes
                Assert.Equal(1, results.Cell(2, 5).GetDouble());            // bursts
                // 5500 is the 11 gaps of 500 ms between the first spike (5 s) and the last (10.5
                // s).
                Assert.Equal(5500, results.Cell(2, 7).GetDouble());         // burst duration [ms]
                Assert.Equal(12, results.Cell(2, 9).GetDouble());           // spikes per burst

                IXLWorksheet spikes = workbook.Worksheet("Spikes");
                Assert.Equal(5, spikes.Cell(2, 1).GetDouble());             // first spike [s]
                Assert.Equal(1, spikes.Cell(2, 2).GetDouble());             // amplitude (1000 µV) [mV]
                // Spike rows run from 2 to 14, so row 14 holds the 13th spike, the one at 15 s.
                Assert.Equal(15, spikes.Cell(14, 1).GetDouble());

                IXLWorksheet log1 = workbook.Worksheet("Log");
                Assert.Equal(log.GUID.ToString(), log1.Cell(2, 1).GetString());
                Assert.Equal("Islets", workbook.Worksheet("Lab Book").Cell(1, 2).GetString());

                // the software info reads no Windows registry here; the rest of it is exported
                IXLWorksheet software = workbook.Worksheet("Software");
                Assert.StartsWith("BetaScreen-v", software.Cell(2, 2).GetString());
                Assert.Contains(Environment.OSVersion.VersionString, software.Cell(3, 2).GetString());
            }
        }

        [Fact]
        public void OnlyThePartsTheConfigurationSelectsAreExported()
        {
            var configuration = new Export.Configuration();
            // Each public property of Configuration is set to false by reflection, so each must be
            // a settable bool, or SetValue throws.
            foreach (var flag in typeof(Export.Configuration).GetProperties())
            {
                flag.SetValue(configuration, false);
            }

            configuration.ExportLog = true;
            configuration.ExportSettings = true;

            Assert.True(Export.ExportToExcel(Analyze().Results, new List<Interval>(), new ExperimentLog(new SettingsExperiment(0), true), path, configuration));

            using (var workbook = new XLWorkbook(path + Export.ExcelExtension))
            {
                // Only the two selected sheets are written, and in this order.
                Assert.Equal(new[] { "Log", "Settings" }, workbook.Worksheets.Select(w => w.Name));
            }
        }

        [Fact]
        public void TheExportFileNameCarriesTheTimeOnTheTwentyFourHourClock()
        {
            // The hour 15 appears as "15", not "03", so the name uses the 24-hour clock in the
            // form year-month-day_hour-minute-second.
            Assert.Equal("2026-03-04_15-06-07_Result Headstage A1", ControlBase.GetExportFileNameWithoutExtension(new DateTime(2026, 3, 4, 15, 6, 7), "A1"));
        }
    }
}
