using System;
using System.IO;
using System.Xml.Linq;
using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
using Xunit;

namespace SolneNor.Tests.SolneNorAnalyzer
{
    /// <summary>
    /// The analyzer saves its setup as &lt;setup folder&gt;/&lt;name&gt;.msa (MainWindowViewModelBase.WriteSetupXmlFile) and
    /// lists the *.msa files of the folder in the load dialog from the elements read here
    /// (MainWindowViewModel.GetExperimentFileInfoList): the view models of both windows name WPF types and cannot load.
    /// </summary>
    public class AnalyzerSetupFileTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder under the temp path, so parallel or repeated runs never
        /// see each other's .msa files.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "SolneNorAnalyzerSetups" + Guid.NewGuid().ToString("N"));

        public AnalyzerSetupFileTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        [Fact]
        public void SavedSetupCarriesWhatTheLoadListShowsAndLoadsBack()
        {
            var persistance = new ExperimentSetupPersistance("SolneNorAnalyzer", "1.0.0.0");
            string file = Path.Combine(directory, "Rack.msa");

            // The same "Rack.msa" is passed as the file name inside the document and as the path,
            // so OriginalFileName can be checked against it below.
            ExperimentSetupPersistance.WriteXmlToFile(persistance.CreateXDocumentFromExperiment("Rack.msa", "raw data, filtered", new InstrumentControl(), new ExperimentDiagramSettings()), file);

            XElement root = XDocument.Load(file).Root;
            XElement experiment = root.Element("Experiment");
            Assert.Equal(1, int.Parse(experiment.Attribute("Version").Value));
            Assert.Equal("raw data, filtered", experiment.Element("Description").Value);
            Assert.Equal("Rack.msa", experiment.Element("OriginalFileName").Value);
            // Only the date part is compared, because the test cannot know the time the file was
            // written.
            Assert.Equal(DateTime.Today, DateTime.Parse(root.Element("ExperimentSetup").Element("FileDate").Value).Date);

            // A failed load is reported through LoadResult rather than thrown, and FailReason
            // becomes the assert message.
            LoadResult loaded = persistance.LoadFromXmlFile(file, directory);
            Assert.False(loaded.LoadFailed, loaded.FailReason);
        }
    }
}
