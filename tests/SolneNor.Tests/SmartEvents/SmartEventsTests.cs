/*
 * Tests SmartEvents parsing of semicolon-separated event files that start with a "#" header, and
 * tests that Header reads back the header text it builds. Each test gets a fresh class instance,
 * so the constructor creates a new temporary folder for every test and Dispose deletes it.
 * WriteFile puts the content into that folder and returns the path. The rejection test covers a
 * missing file, a missing header, a missing trial count, an unknown event ID and a row with too
 * few fields.
 */
using System;
using System.IO;
using System.Linq;
using SmartBRANELORInterface;
using Xunit;

namespace SolneNor.Tests.SmartEvents
{
    public class SmartEventsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test has its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SolneNorSmart" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Event Names holds id:name pairs separated by ";". A name may itself contain ":", as
        /// "Zone B: center" shows, and the test expects it back whole.
        /// </summary>
        private const string header =
            "# File Version: 1\n" +
            "# BRANELOR Guid: 5f0c2a51-3b6e-4a0e-9d43-2a7c81e4b9f0\n" +
            "# Video: C:\\Videos\\mouse1.avi\n" +
            "# Report Type: Zone Transition List\n" +
            "# Number of Events: 2\n" +
            "# Event Names: 1:Zone A;2:Zone B: center\n" +
            "# Number of Trials: 2\n\n\n";

        public SmartEventsTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string WriteFile(string name, string content)
        {
            string fileName = Path.Combine(folder, name);
            File.WriteAllText(fileName, content);
            return fileName;
        }

        [Fact]
        public void SmartEventFileGivesHeaderTrialsEventNamesAndMarkers()
        {
            // Rows are trial;name;event;start;duration. Event 2 appears before event 1 in trial 1,
            // yet GetEventsByTrial(1) is expected to return { 1, 2 }.
            string fileName = WriteFile("zones.csv", header +
                "# Trial;Trial Name;Event;Start Time;Duration\n" +
                "1;Open field;2;1500;300\n" +
                "1;Open field;1;0;1500\n" +
                "1;Open field;2;2000;250\n" +
                "2;Retest;1;100;50\n");
            using var smartEvents = new SmartBRANELORInterface.SmartEvents();

            Assert.True(smartEvents.ValidateFile(fileName));
            smartEvents.GetSmartEventsFromFile(fileName);
            // "#" is the prefix that marks header rows.
            var fileHeader = smartEvents.GetFileHeader(fileName, "#");

            Assert.Equal("Zone Transition List", fileHeader.ReportType);
            Assert.Equal(@"C:\Videos\mouse1.avi", fileHeader.VideoFilePath);
            Assert.Equal(new Guid("5f0c2a51-3b6e-4a0e-9d43-2a7c81e4b9f0"), fileHeader.BRANELORGuid);
            Assert.Equal(2, smartEvents.GetNumberOfTrials());
            Assert.Equal("Open field", smartEvents.GetTrialName(1));
            Assert.Equal("Retest", smartEvents.GetTrialName(2));
            Assert.Equal(new[] { 1, 2 }, smartEvents.GetEventsByTrial(1));
            Assert.Equal(new[] { 1 }, smartEvents.GetEventsByTrial(2));
            Assert.Equal("Zone A", smartEvents.GetEventName(1));
            Assert.Equal("Zone B: center", smartEvents.GetEventName(2));
            // Arguments are trial 1 and event 2, and the markers are expected in file order: 1500
            // µs, then 2000 µs.
            Assert.Equal(new[] { (1500, 300), (2000, 250) }, smartEvents.GetEventMarkersByID(1, 2).Select(m => (m.StartTime, m.Duration)));
        }

        [Fact]
        public void HeaderReadsBackWhatItBuilds()
        {
            var built = new Header
            {
                FileVersion = "1",
                BRANELORGuid = Guid.NewGuid(),
                VideoFilePath = @"D:\Data\mouse 2.avi",
                ReportType = "Activity Episode List",
                NumberOfEvents = "3",
                EventNamesList = "0:Inactive;1:Active;2:Time: 0-5 min",
                NumberOfTrials = "1"
            };
            var read = new Header();

            // IsHeaderRow also fills the properties of read, which the asserts below compare with
            // built.
            var rows = built.BuildFileHeader().Split(Environment.NewLine);
            var recognised = rows.Select(read.IsHeaderRow).ToArray();

            // The first seven parts are header rows and the last three are not.
            Assert.Equal(new[] { true, true, true, true, true, true, true, false, false, false }, recognised);
            Assert.Equal(built.BRANELORGuid, read.BRANELORGuid);
            Assert.Equal(built.VideoFilePath, read.VideoFilePath);
            Assert.Equal(built.ReportType, read.ReportType);
            Assert.Equal(built.EventNamesList, read.EventNamesList);
            Assert.Equal(built.NumberOfTrials, read.NumberOfTrials);
        }

        [Fact]
        public void FilesWithoutUsableHeaderOrWithBadEventRowsAreRejected()
        {
            using var smartEvents = new SmartBRANELORInterface.SmartEvents();
            string noHeader = WriteFile("plain.csv", "1;Open field;1;0;1500\n");
            // Only the trial count line is removed, and that alone makes validation fail.
            string noTrials = WriteFile("notrials.csv", header.Replace("# Number of Trials: 2\n", "") + "1;Open field;1;0;1500\n");
            // Event 3 is not in Event Names, so reading it throws FormatException.
            string unknownEvent = WriteFile("unknown.csv", header + "1;Open field;3;0;1500\n");
            // This row has four fields instead of five.
            string missingField = WriteFile("short.csv", header + "1;Open field;1;0\n");

            // A file that does not exist makes ValidateFile return false rather than throw.
            Assert.False(smartEvents.ValidateFile(Path.Combine(folder, "missing.csv")));
            Assert.False(smartEvents.ValidateFile(noHeader));
            Assert.Null(smartEvents.GetFileHeader(noHeader, "#"));
            Assert.False(smartEvents.ValidateFile(noTrials));
            Assert.Throws<FormatException>(() => smartEvents.GetSmartEventsFromFile(unknownEvent));
            Assert.Throws<FormatException>(() => smartEvents.GetSmartEventsFromFile(missingField));
        }
    }
}
