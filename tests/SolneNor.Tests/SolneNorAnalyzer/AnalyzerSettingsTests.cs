/*
 * Checks that ApplicationSettings takes its edition and program name from the shipped
 * SpecialApplication.ini, reads window values and paths from the per-user ini, and writes changed
 * paths back so that a new instance reads them. The constructor gives each test its own temporary
 * folder and points XDG_CONFIG_HOME at it. WriteUserIni then lays out the user ini in that folder
 * before any ApplicationSettings is created, because every assertion reads values right after
 * construction. Dispose restores the variable and deletes the folder, including every ini and
 * subfolder a test made.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using AnalyzerMain;
using AnalyzerMain.OptionsDialog;
using Xunit;
using static GalteLio.Tools.GeneralTools;

namespace SolneNor.Tests.SolneNorAnalyzer
{
    /// <summary>
    /// ApplicationSettings reads ConfigFiles/SpecialApplication.ini beside the program (laid out by the build) and the
    /// per-user ini under the application-data folder, which the tests move to a temporary folder (XDG_CONFIG_HOME).
    /// The variable is the process's: the collection runs alone, after the tests that run in parallel.
    /// </summary>
    [Collection("Analyzer settings")]
    public class AnalyzerSettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID suffix gives each test its own
        /// folder and no test sees another's files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "SolneNorAnalyzer" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// This field initializer runs before the constructor body changes the variable, so it
        /// holds the caller's value. It may be null when the variable was unset, and setting null
        /// back removes the variable again.
        /// </summary>
        private readonly string previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public AnalyzerSettingsTests()
        {
            Directory.CreateDirectory(directory);
            // The expected ini path in WriteUserIni is built from this folder, so settings created
            // before this line would look elsewhere.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", directory);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previousConfigHome);
            // The recursive delete removes the user ini and every folder made by Folder.
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Creates the subfolder so that each path written to the ini exists, and returns the full
        /// path the assertions compare with. Calling it twice with one name does no harm.
        /// </summary>
        private string Folder(string name)
        {
            string folder = Path.Combine(directory, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The user's ini as the program keeps it, all paths in the temporary folder.</summary>
        private string WriteUserIni()
        {
            // The folder name matches the ProgramName the first test expects, and GetIniFilePath
            // must return exactly this path.
            string userIni = Path.Combine(directory, "SolneNor Analyzer", "SolneNor Analyzer.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(userIni));
            // Only WindowWidth is given under [GUI], so the expected WindowHeight of 600 in the
            // first test does not come from this file.
            File.WriteAllLines(userIni, new[]
            {
                "[GUI]", "WindowWidth=1280", "RestoreDockingManager=True",
                "[Config]",
                "PathToRackFiles=" + Folder("setups"), "PathToExperimenterDataFiles=" + Folder("data"),
                "PathToRecorderDataFiles=" + Folder("recorder"), "PathToUserConfigFiles=" + Folder("user"),
                "PathToPanlabSmartEventFiles=" + Folder("panlab events"), "PathToPanlabVideoFiles=" + Folder("panlab videos")
            });
            return userIni;
        }

        /// <summary>
        /// Collects traced lines so that the unknown-edition test can look for its message. Only
        /// WriteLine is recorded, and the lock is there because tracing may happen on any thread.
        /// </summary>
        private sealed class ErrorListener : TraceListener
        {
            public readonly List<string> Messages = new List<string>();
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Messages) Messages.Add(message); }
        }

        [Fact]
        public void EditionComesFromSpecialApplicationIniAndTheUserIniIsRead()
        {
            string userIni = WriteUserIni();

            var settings = new ApplicationSettings();

            // Shows that the build laid the configuration files out beside the program, MEA60.xml
            // being one of them.
            Assert.True(File.Exists(Path.Combine(ApplicationSettings.ConfigurationFilePath, "MEA60.xml")));
            Assert.Equal(EnEdition.Analyzer, settings.AnalyzerEdition);
            Assert.Equal("SolneNor Analyzer", settings.ProgramName);
            Assert.Equal(userIni, settings.GetIniFilePath());
            Assert.Equal((1280, 600, true), (settings.WindowWidth, settings.WindowHeight, settings.RestoreDockingManager));
            Assert.Equal(Path.Combine(directory, "setups"), settings.PathToRackFiles);
            // DiagramConnectorType is not in the user ini written here, so 2 does not come from
            // it.
            Assert.Equal(2, settings.DiagramConnectorType);
        }

        [Fact]
        public void UnknownEditionIsReportedAndTheDefaultEditionUsed()
        {
            WriteUserIni();
            // The shipped file in the output folder is overwritten below, so its text is kept here
            // and put back in finally; otherwise later tests would read the wrong edition.
            string specialIni = Path.Combine(ApplicationSettings.ConfigurationFilePath, "SpecialApplication.ini");
            string shipped = File.ReadAllText(specialIni);
            var listener = new ErrorListener();
            // Added before construction so that the report is caught, and removed in finally so
            // that it does not go on collecting after this test.
            Trace.Listeners.Add(listener);
            try
            {
                // Cardio2D is not an edition the settings accept, so they fall back to Analyzer
                // and report the name through Trace.
                File.WriteAllText(specialIni, "[SpecialApplication]\nApplication=Cardio2D\n");

                var settings = new ApplicationSettings();

                Assert.Equal(EnEdition.Analyzer, settings.AnalyzerEdition);
                Assert.Contains(listener.Messages, m => m.Contains("unknown edition Cardio2D"));

                // A known edition gives a different program name from a new instance, so the file
                // is read again by each new ApplicationSettings.
                File.WriteAllText(specialIni, "[SpecialApplication]\nApplication=BetaScreen\n");
                Assert.Equal("Beta-Screen Analyzer", new ApplicationSettings().ProgramName);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
                File.WriteAllText(specialIni, shipped);
            }
        }

        /// <summary>
        /// What MainWindowViewModel.CmdOptionsDialogExecuted does after OK: the dialog's paths into the settings, saved to the ini.
        /// (The dialog's constructor with settings names the Window type, which cannot load here: its designer constructor is used.)
        /// </summary>
        [Fact]
        public void PathChangedInOptionsIsSavedToTheIniAndReadBack()
        {
            WriteUserIni();
            var settings = new ApplicationSettings();
            var options = new DlgOptionsViewModel();
            string newSetups = Path.Combine(directory, "new setups");
            string newPanlabEvents = Path.Combine(directory, "new panlab events");

            options.PathToRackFiles = newSetups;
            options.PathToPanlabSmartEventFiles = newPanlabEvents;
            options.IsPanlab = true;

            // Nothing in the test creates this folder, so setting PathToRackFiles on the dialog
            // model must have made it.
            Assert.True(Directory.Exists(newSetups));
            // Two saves are needed: SavePathsToIni for the general paths, and SavePanlabPathsToIni
            // for the Panlab path and flag. Each value is set before its own save.
            settings.PathToRackFiles = options.PathToRackFiles;
            settings.SavePathsToIni();
            settings.PathToPanlabSmartEventFiles = options.PathToPanlabSmartEventFiles;
            settings.IsPanlabEnabled = options.IsPanlab;
            settings.SavePanlabPathsToIni();

            var readBack = new ApplicationSettings();
            Assert.Equal((newSetups, newPanlabEvents, true), (readBack.PathToRackFiles, readBack.PathToPanlabSmartEventFiles, readBack.IsPanlabEnabled));
            // A path left unchanged in the dialog must keep its original value through both saves.
            Assert.Equal(Path.Combine(directory, "data"), readBack.PathToExperimenterDataFiles);
        }
    }

    [CollectionDefinition("Analyzer settings", DisableParallelization = true)]
    public class AnalyzerSettingsCollection
    {
    }
}
