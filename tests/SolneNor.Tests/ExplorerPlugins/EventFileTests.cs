/*
 * Tests the Panlab SMART event file association of a recording, the mapping between video time
 * codes and recorded sync trigger times, and the OK command of the event file selection dialog.
 * The first test writes a PanlabSmartEventFiles object to a temporary file, reads it back for the
 * same data file GUID and for a different one, and deletes the file in finally so that a failing
 * assert still removes it. The mapper test supplies four trigger times and checks conversions in
 * both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaNor;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.Common.Panlab.PanlabUI;
using ExplorerPlugins.Common.VideoSyncToTimeMapper;
using Xunit;

namespace SolneNor.Tests.ExplorerPlugins
{
    /// <summary>
    /// Job 7: the Panlab SMART file association of a recording (.msrp) and the mapping of Campden video time codes
    /// to the recording's sync triggers.
    /// </summary>
    public class EventFileTests
    {
        private static PanlabSmartEventFileInfo Info(string file, string type, int trial, bool valid)
        {
            // Every info made here is selected and has the path /smart; only file name, type,
            // trial and validity change.
            return new PanlabSmartEventFileInfo { Filename = file, FilePath = "/smart", EventType = type, TrialID = trial, TrialName = "Trial " + trial, IsSelected = true, IsValid = valid };
        }

        [Fact]
        public void SmartEventFilesAreWrittenAndReadForTheirDataFile()
        {
            // A new GUID in the name keeps repeated or parallel runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "SolneNorPanlab_" + Guid.NewGuid().ToString("N") + "." + PanlabSmartFileHandling.PanlabSmartEventFileExtension);
            var dataFileGuid = Guid.NewGuid();
            var written = new PanlabSmartEventFiles { DataFileGuid = dataFileGuid };
            var headstage = new PanlabSmartEventFile { VideoFilename = "mouse1.avi" };
            headstage.FileInfos.Add(Info("zones.txt", "Zone Transition List", 1, true));
            headstage.FileInfos.Add(Info("missing.txt", "Speed Status", 2, false));
            written.SmartEventFiles.Add("HS-1234", headstage);
            try
            {
                Assert.True(PanlabSmartFileHandling.Write(file, written).IsOK());

                var read = new PanlabSmartEventFiles();
                ResultTuple result = PanlabSmartFileHandling.Read(file, dataFileGuid, read);

                // The read message is passed to the assert so that a failure shows why Read
                // refused the file.
                Assert.True(result.IsOK(), result.Message);
                Assert.Equal(dataFileGuid, read.DataFileGuid);
                // FileVersion is never set on the written object, yet it reads back as 1.
                Assert.Equal(1, read.Header.FileVersion);
                PanlabSmartEventFile readHeadstage = read.SmartEventFiles["HS-1234"];
                Assert.Equal("mouse1.avi", readHeadstage.VideoFilename);
                // only the valid event files are kept
                PanlabSmartEventFileInfo info = Assert.Single(readHeadstage.FileInfos);
                Assert.Equal(("zones.txt", "/smart", "Zone Transition List", 1, "Trial 1", true), (info.Filename, info.FilePath, info.EventType, info.TrialID, info.TrialName, info.IsSelected));

                // the association belongs to one data file
                var other = Guid.NewGuid();
                // Reading the same file for another GUID fails, and the message names the GUID
                // that was asked for, in the hyphenated D format.
                ResultTuple wrongFile = PanlabSmartFileHandling.Read(file, other, new PanlabSmartEventFiles());
                Assert.False(wrongFile.IsOK());
                Assert.Contains(other.ToString("D"), wrongFile.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void VideoTimeCodesMapToTheSyncTriggers()
        {
            var mapper = new VideoSyncToTimeMapper { ExperimentDuration = 4000 };
            // Before SetSyncSignal there are no triggers, so the time stamp maps to -1.
            Assert.Equal(-1, mapper.GetNearestTCForTimeStampInMicroSec(1500));
            mapper.SetSyncSignal(new long[] { 1000, 2000, 3000, 4000 });

            // odd time codes sit on a trigger (within a quarter of the interval), even ones between two triggers
            Assert.Equal(new[] { 1, 1, 2, 3, 3, 7, 8 }, new long[] { 500, 1100, 1500, 1900, 2100, 4000, 4500 }.Select(mapper.GetNearestTCForTimeStampInMicroSec));
            // Odd code 2k-1 maps to the k-th trigger (1→1000, 3→2000, 7→4000), and 9 lies past the
            // fourth trigger, so it is held at the last trigger time 4000.
            Assert.Equal(new long[] { 1000, 2000, 4000, 4000 }, new[] { 1, 3, 7, 9 }.Select(mapper.GetTimeStampForTCinMicroSecs));
            Assert.Equal((4, 4000L), (mapper.SyncEventCount, mapper.LastSyncTimeStamp));
        }

        [Fact]
        public void OkWithoutSmartEventFilesClosesTheDialog()
        {
            var viewModel = new DlgSelectSmartEventFilesViewModel(new PanlabSmartEventFiles());
            bool closed = false;
            viewModel.CloseAction = () => closed = true;

            // Even with an empty PanlabSmartEventFiles, OK must invoke CloseAction, and the flag
            // shows that this happened during Execute.
            viewModel.CmdOkButtonClicked.Execute(null);

            Assert.True(closed);
        }
    }
}
