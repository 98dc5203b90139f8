/*
 * Checks that the three explorers' settings classes survive a write to XML and a read back, and
 * that the open-file window size persists in an ini file in a given folder. Each settings object
 * is written with GetXmlString, wrapped by SettingsNode, and read back by a static FromXmlString
 * whose result must be OK. The ini test writes with one ExplorerIniFile and reads with a new one
 * on the same folder.
 */
using System;
using System.IO;
using System.Xml.Linq;
using ExplorerPlugins.Common.IniFileHandling;
using ExplorerPlugins.EvraNo;
using ExplorerPlugins.SyreNor;
using ExplorerPlugins.ValreMex;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Job 9: the explorers' settings go into the analyzer setup and come back (SetSettingsFromXmlString takes the
    /// first node of the instrument's settings node); the open-file window size is kept in Explorer.ini.
    /// </summary>
    public class ExplorerSettingsTests
    {
        /// <summary>
        /// Wraps the written XML in a Settings element and returns only its first child node as
        /// text, so any further top-level elements in the string are dropped; XElement.Parse throws
        /// if the wrapped text is not well-formed.
        /// </summary>
        private static string SettingsNode(string settingsXml) => XElement.Parse("<Settings>" + settingsXml + "</Settings>").FirstNode.ToString();

        [Fact]
        public void ExplorerSettingsRoundTripThroughTheSetupXml()
        {
            // PathToUserConfig is set here only so that the null check below can show it does not
            // survive the round trip.
            var raw = new RawDataExplorerSettings { PathToDataFiles = "/data", PathToConfigFiles = "/config", SelectedArrayIndex = 2, OpenFileWithFileDialog = true, PathToUserConfig = "/user" };
            // A nested display value, checked below to show that nested elements are written and
            // read too; as a decimal, 2.5 compares exactly.
            raw.ExplorerDataDisplaySettings.ExplorerTimeRangeInterval.ActualValueInSeconds = 2.5m;
            // Raw settings are read through ExplorerSettingsWithEvents.FromXmlString, while the
            // spike and sweep settings use their own class's FromXmlString.
            Assert.True(ExplorerSettingsWithEvents.FromXmlString(SettingsNode(raw.GetXmlString()), out RawDataExplorerSettings rawRead).IsOK());
            // Tuples compare element by element, so one assert covers all five values.
            Assert.Equal(("/data", "/config", 2, true, 2.5m), (rawRead.PathToDataFiles, rawRead.PathToConfigFiles, rawRead.SelectedArrayIndex, rawRead.OpenFileWithFileDialog,
                rawRead.ExplorerDataDisplaySettings.ExplorerTimeRangeInterval.ActualValueInSeconds));
            // paths of the program, not of the setup, are not saved
            Assert.Null(rawRead.PathToUserConfig);

            var spike = new SpikeExplorerSettings { PathToDataFiles = "/spikes", SelectedArrayIndex = 1 };
            Assert.True(SpikeExplorerSettings.FromXmlString(SettingsNode(spike.GetXmlString()), out SpikeExplorerSettings spikeRead).IsOK());
            Assert.Equal(("/spikes", 1), (spikeRead.PathToDataFiles, spikeRead.SelectedArrayIndex));

            var sweep = new SweepExplorerSettings { PathToDataFiles = "/sweeps", SelectedArrayIndex = 3, OpenFileWithFileDialog = true };
            Assert.True(SweepExplorerSettings.FromXmlString(SettingsNode(sweep.GetXmlString()), out SweepExplorerSettings sweepRead).IsOK());
            Assert.Equal(("/sweeps", 3, true), (sweepRead.PathToDataFiles, sweepRead.SelectedArrayIndex, sweepRead.OpenFileWithFileDialog));
        }

        [Fact]
        public void OpenFileWindowSizeIsKeptInExplorerIni()
        {
            // The "N" Guid format gives 32 hex digits with no dashes, so each run gets its own
            // folder and never reads an ini left by another run.
            string folder = Path.Combine(Path.GetTempPath(), "SolneNorExplorerIni_" + Guid.NewGuid().ToString("N"));
            try
            {
                var ini = new ExplorerIniFile(folder);
                // A fresh ExplorerIniFile on an empty folder reports 0 by 0.
                Assert.Equal((0, 0), (ini.FileOpenWindowWidth, ini.FileOpenWindowHeight));
                ini.FileOpenWindowWidth = 800;
                ini.FileOpenWindowHeight = 600;
                // The file on disk is checked only after SaveGuiToIni.
                ini.SaveGuiToIni();

                Assert.True(File.Exists(Path.Combine(folder, "Explorer.ini")));
                // A second instance must read from disk, so the 800 by 600 cannot come from the
                // first object's fields.
                var read = new ExplorerIniFile(folder);
                Assert.Equal((800, 600), (read.FileOpenWindowWidth, read.FileOpenWindowHeight));
            }
            finally
            {
                // The delete is recursive and sits in finally, so it runs even when an assert
                // fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
