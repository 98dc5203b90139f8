/*
 * Checks that DlgAboutViewModel builds its display strings from the analyzer assembly's name and
 * version, and that setting an edition adds it to the full program name.
 */
using AnalyzerMain;
using AnalyzerMain.AboutDialog;
using Xunit;

namespace SolneNor.Tests.SolneNorAnalyzer
{
    /// <summary>
    /// The strings the About dialog shows (set by MainWindowViewModel.CmdAboutDialogExecuted).
    /// </summary>
    public class AnalyzerAboutTests
    {
        [Fact]
        public void AboutShowsProgramNameEditionAndVersion()
        {
            // The name and version are taken from the assembly that holds ApplicationSettings.
            var about = new DlgAboutViewModel { ProgramName = typeof(ApplicationSettings).Assembly.GetName().Name, ProgramVersion = typeof(ApplicationSettings).Assembly.GetName().Version.ToString() };
            Assert.Equal(("SolneNorAnalyzer", "About SolneNorAnalyzer", "1.0.0.0"), (about.ProgramNameFull, about.AboutProgramName, about.ProgramVersion));

            about.Edition = "Beta-Screen Edition";
            // The edition is appended on a new line, in parentheses.
            Assert.Equal("SolneNorAnalyzer\n(Beta-Screen Edition)", about.ProgramNameFull);
        }
    }
}
