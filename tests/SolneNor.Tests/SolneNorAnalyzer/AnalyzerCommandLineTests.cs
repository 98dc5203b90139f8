/*
 * Checks how AnalyzerCommandLineOptions reads the analyzer's start arguments, with the program
 * path first: a full set of options is matched, and with no options nothing is matched. A trace
 * level number maps to TraceLevel; 0 means Off when -l is absent, and an undefined number gives
 * Error.
 */
using System.Diagnostics;
using AnalyzerMain;
using Xunit;

namespace SolneNor.Tests.SolneNorAnalyzer
{
    /// <summary>
    /// The start of the analyzer: MainWindow parses Environment.GetCommandLineArgs() (the program path first) with these options.
    /// </summary>
    public class AnalyzerCommandLineTests
    {
        private const string Program = "SolneNorAnalyzer.dll";

        [Fact]
        public void AllOptionsOfTheStartAreRead()
        {
            // Each option that takes a value is followed by it; "-l 3" maps to TraceLevel.Info,
            // whose enum value is 3.
            var options = new AnalyzerCommandLineOptions(new[] { Program, "-d", "-t", "-l", "3", "-tpv", "Campden", "-f", "/data/recording.msrd", "-r", "-exp", "two filters.msa" });

            Assert.True(options.IsDebugMode);
            Assert.True(options.IsTestMode);
            Assert.Equal(TraceLevel.Info, options.GetTraceLevel());
            Assert.Equal("Campden", options.GetThirdPartyVendor());
            Assert.Equal("/data/recording.msrd", options.GetFileToOpen());
            Assert.True(options.AutoLoadRawDataExplorer.IsMatched);
            Assert.True(options.ExperimentSetupOption.IsMatched);
            Assert.Equal("two filters.msa", (string)options.ExperimentSetupOption.Value);
        }

        [Fact]
        public void WithoutOptionsNothingIsMatchedAndAnUnknownTraceLevelIsError()
        {
            // Only the program path is given, so every flag stays unmatched and every getter
            // returns null.
            var none = new AnalyzerCommandLineOptions(new[] { Program });
            Assert.False(none.IsDebugMode || none.IsTestMode || none.AutoLoadRawDataExplorer.IsMatched || none.ExperimentSetupOption.IsMatched);
            Assert.Null(none.GetThirdPartyVendor());
            Assert.Null(none.GetFileToOpen());
            Assert.Equal(TraceLevel.Off, none.GetTraceLevel());

            // 9 is not a defined TraceLevel value, so Error is returned.
            Assert.Equal(TraceLevel.Error, new AnalyzerCommandLineOptions(new[] { Program, "-l", "9" }).GetTraceLevel());
        }
    }
}
