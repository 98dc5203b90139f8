/*
 * Tests BurstAsciiExporter, which writes burst results as tab-separated text. Three channel bursts
 * and one network burst go into the view model's display, and hardware IDs 11 and 12 are named A1
 * and A2 by a linear layout. The first export uses the default configuration. The second uses one
 * made from a dialog view model with three tables switched off and writes to the same file. The
 * file is removed in finally even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.MeaConfigurations;
using Branelor.NeuroTools;
using CommonInstruments.CommonBurstAnalyzer;
using CommonInstruments.CommonBurstAnalyzer.Accessories;
using Xunit;

namespace SolneNor.Tests.CommonInstruments
{
    /// <summary>
    /// Job 5: export the burst results as text with the <see cref="BurstAsciiExporter"/> the burst analyzer creates.
    /// </summary>
    public class BurstExportTests
    {
        [Fact]
        public void WritesTheBurstAndNetworkBurstTablesChosenInTheDialog()
        {
            var viewModel = new BurstAnalyzerViewModel();
            // Arguments as the assertions read them: channel, start and length in µs, written as
            // seconds with six decimals, so 1,000,000 becomes 1.000000 and 250,000 becomes
            // 0.250000.
            viewModel.BurstAnalyzerDisplayViewModel.AppendBurstData(11, 1_000_000, 250_000, true);
            viewModel.BurstAnalyzerDisplayViewModel.AppendBurstData(12, 1_100_000, 150_000, true);
            viewModel.BurstAnalyzerDisplayViewModel.AppendBurstData(12, 3_000_000, 500_000, true);
            viewModel.BurstAnalyzerDisplayViewModel.AppendNetworkBurstData(1_050_000, 400_000);
            var exporter = new BurstAsciiExporter
            {
                BurstAnalyzerViewModel = viewModel,
                NetworkBurstDetectors = new Dictionary<int, NetworkBurstDetector> { { 0, new NetworkBurstDetector(0) } },
            };
            MeaLayout layout = MeaLayout.GetStandardLinearLayout(new Dictionary<int, string> { { 11, "A1" }, { 12, "A2" } }, "Test", 2);
            List<MeaElectrode> channels = layout.Electrodes(0).ToList();
            string file = Path.Combine(Path.GetTempPath(), "SolneNorBursts_" + Guid.NewGuid().ToString("N") + ".txt");

            try
            {
                exporter.WriteToFile(file, channels, layout, 0, new BurstAsciiExportConfig());
                string[] lines = File.ReadAllLines(file);

                Assert.Equal("SolneNor Experimenter Burst Analyzer ASCII Export", lines[0]);
                // The per-channel burst counts: one for A1, two for A2.
                Assert.Contains("A1\t1", lines);
                Assert.Contains("A2\t2", lines);
                Assert.Contains("A1\t1.000000\t0.250000", lines);
                Assert.Contains("A2\t3.000000\t0.500000", lines);
                // The network burst row gives its number, its start 1.05 s and its length 0.4 s.
                Assert.Contains("1\t1.050000\t0.400000", lines);
                Assert.Contains(lines, l => l.StartsWith("Spikes\tNetwork Bursts"));

                var dialog = new BurstAsciiExportDialogViewModel { ExportChannelBursts = false, ExportNetworkBursts = false, ExportNetworkSummary = false };
                // The same path is written again, so the assertions below hold only if the file is
                // replaced rather than appended to.
                exporter.WriteToFile(file, channels, layout, 0, BurstAsciiExportConfig.CreateFromViewModel(dialog));
                lines = File.ReadAllLines(file);

                // The per-channel counts stay, since the dialog does not switch that table off.
                Assert.Contains("A2\t2", lines);
                Assert.DoesNotContain("A2\t3.000000\t0.500000", lines);
                Assert.DoesNotContain(lines, l => l.StartsWith("Network Burst") || l.StartsWith("Spikes\t"));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
