/*
 * Saves an experiment setup to a .mexp file and loads it back with ExperimentSetupPersistance. The
 * setup holds instrument connections, a sync connection and a node position. Two load failures are
 * also checked: a file with a foreign root element, and an instrument no plug-in provides. Each
 * test instance creates a fresh temp directory in the constructor and deletes it with its contents
 * in Dispose. The class is in the "GalteLio plug-in host" collection, so xUnit does not run it in
 * parallel with other classes there. One of its tests replaces the static
 * InstrumentFactory.GetInstrumentInstanceByPredicate.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalteLio.InstrumentManagement;
using GalteLio.Persistance;
using GalteLio.PluginManagement;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Xunit;

namespace SolneNor.Tests.GalteLio
{
    /// <summary>
    /// Instruments cannot be created here (every ISolnenorSuiteInstrument touches WPF types when loaded), so the graph
    /// is built from the connections between instrument IDs, as the experiment setup holds them.
    /// </summary>
    [Collection("GalteLio plug-in host")]
    public class ExperimentSetupTests : IDisposable
    {
        /// <summary>
        /// A Guid suffix gives each test instance its own directory.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "SolneNorSetup" + Guid.NewGuid().ToString("N"));

        public ExperimentSetupTests()
        {
            Directory.CreateDirectory(directory);
        }

        public void Dispose()
        {
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// Builds an identifier from metadata alone, setting only the fields given here; the
        /// instance number tells apart two instances of the same instrument.
        /// </summary>
        private static InstrumentIdentifier ID(string uniqueName, string displayName, string deviceCategory, string guid, int instance)
        {
            var metadata = new BranelorExtensionMetadataAttribute
            {
                UniqueName = uniqueName, DisplayName = displayName, DeviceCategory = deviceCategory,
                PaletteCategory = "General", Guid = guid, VersionMajor = 1, VersionMinor = 6, VersionBuild = "0"
            };
            return new InstrumentIdentifier(metadata, instance);
        }

        private static readonly InstrumentIdentifier explorer = ID("SweepExplorer", "Sweep Explorer", "DataSource", "D459F28E-ED50-4FBE-9B90-2553FEAB0BD9", 1);
        private static readonly InstrumentIdentifier filter = ID("OfflineFilterInstrument", "Filter", "None", "3DBEC31A-9694-442A-9FD8-5752DADFFED3", 1);
        /// <summary>
        /// The detector is instance 2, so "(2)" in the loaded connection text shows that the
        /// instance number survives the file.
        /// </summary>
        private static readonly InstrumentIdentifier detector = ID("OfflineSpikeDetector", "Spike Detector", "None", "4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037", 2);
        private static readonly InstrumentIdentifier sweepAnalyzer = ID("OfflineSweepAnalyzer", "Sweep Analyzer", "None", "6A8E5B0C-3D1F-4C2A-9E7B-1F0D2C3B4A59", 1);

        /// <summary>
        /// Both port IDs take outType, while the in port gets its own port type and specific type;
        /// the first PortID argument is null.
        /// </summary>
        private static Connection Connect(InstrumentIdentifier outInstrument, EnStreamType outType, EnStreamSpecificType outSpecific,
                                          InstrumentIdentifier inInstrument, Port.EnPortType inPortType, EnStreamSpecificType inSpecific, bool hidden)
        {
            return new Connection(outInstrument, new PortID(null, outType, outSpecific, Port.EnPortType.Output),
                                  inInstrument, new PortID(null, outType, inSpecific, inPortType), hidden);
        }

        [Fact]
        public void SetupWithConnectionsIsSavedAndLoadedBack()
        {
            var control = new InstrumentControl();
            var explorerToFilter = Connect(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, filter, Port.EnPortType.Input, EnStreamSpecificType.ElectrodeData, false);
            var filterToDetector = Connect(filter, EnStreamType.Analog, EnStreamSpecificType.FilteredData, detector, Port.EnPortType.Input, EnStreamSpecificType.FilteredData, true);
            // Goes to the detector's TriggerInput port and is deleted again below.
            var triggerToDetector = Connect(explorer, EnStreamType.Trigger, EnStreamSpecificType.DigitalEvents, detector, Port.EnPortType.TriggerInput, EnStreamSpecificType.DigitalEvents, false);
            // The sync connection is hidden; that flag is checked after loading.
            var sweepSync = new SyncConnection(explorer, new SyncPortID(null, SyncPort.EnSyncChannelType.OfflineSweepAnalyzer, SyncPort.EnSyncPortType.Output),
                                               sweepAnalyzer, new SyncPortID(null, SyncPort.EnSyncChannelType.OfflineSweepAnalyzer, SyncPort.EnSyncPortType.Input), true);
            control.AddConnection(explorerToFilter);
            control.AddConnection(filterToDetector);
            control.AddConnection(triggerToDetector);
            control.AddSyncConnection(sweepSync);
            // the user deletes the trigger connection again
            control.DeleteConnection(Connect(explorer, EnStreamType.Trigger, EnStreamSpecificType.DigitalEvents, detector, Port.EnPortType.TriggerInput, EnStreamSpecificType.DigitalEvents, false));
            Assert.Equal(2, control.GetNumberOfConnections());

            var diagram = new ExperimentDiagramSettings();
            // Only the filter gets a node position; it is read back with
            // GetNodePositionForInstrument at the end.
            diagram.NodeSettings.Add(new NodeSettings { InstrumentID = filter, NodePosition = new NodePosition { PositionX = 320, PositionY = 140, Width = 150, Height = 80 } });
            var persistance = new ExperimentSetupPersistance("SolneNorAnalyzer", "2.11.0.0");
            string file = Path.Combine(directory, "two instruments.mexp");

            // The XDocument is written to disk and the same persistance object reads it from the
            // file, so nothing is carried over in memory.
            ExperimentSetupPersistance.WriteXmlToFile(persistance.CreateXDocumentFromExperiment("recording.msrd", "filter and detector", control, diagram), file);
            LoadResult loaded = persistance.LoadFromXmlFile(file, directory);

            Assert.False(loaded.LoadFailed);
            Assert.True(loaded.VersionTestResult.IsOK());
            // Only connections were added to the control and no instruments, so no instrument can
            // fail to load.
            Assert.Empty(loaded.FailedInstruments);
            Assert.Empty(loaded.FailedConnections);
            // Loaded connections keep the order they were added in, with the filter-to-detector
            // one hidden.
            Assert.Equal(new[] { $"SweepExplorer(1) {EnStreamType.Analog}/{EnStreamSpecificType.ElectrodeData} -> OfflineFilterInstrument(1) Input/{EnStreamSpecificType.ElectrodeData} shown",
                                 $"OfflineFilterInstrument(1) {EnStreamType.Analog}/{EnStreamSpecificType.FilteredData} -> OfflineSpikeDetector(2) Input/{EnStreamSpecificType.FilteredData} hidden" },
                         loaded.LoadedConnections.Select(c => $"{c.OutInstrument.UniqueName}({c.OutInstrument.Instance}) {c.OutPortID.StreamType}/{c.OutPortID.StreamSpecificType}"
                                                            + $" -> {c.InInstrument.UniqueName}({c.InInstrument.Instance}) {c.InPortID.PortType}/{c.InPortID.StreamSpecificType}"
                                                            + (c.IsHidden ? " hidden" : " shown")));
            // The Guid given as a string in the metadata is kept on the loaded identifier.
            Assert.Equal(new Guid("3DBEC31A-9694-442A-9FD8-5752DADFFED3"), loaded.LoadedConnections[0].InInstrument.Guid);

            var sync = Assert.Single(loaded.LoadedSyncConnections);
            Assert.Equal(("SweepExplorer", SyncPort.EnSyncPortType.Output, "OfflineSweepAnalyzer", SyncPort.EnSyncPortType.Input, SyncPort.EnSyncChannelType.OfflineSweepAnalyzer, true),
                         (sync.OutInstrument.UniqueName, sync.OutSyncPortID.SyncPortType, sync.InInstrument.UniqueName, sync.InSyncPortID.SyncPortType, sync.InSyncPortID.SyncChannelType, sync.IsHidden));

            NodePosition position = loaded.ExperimentDiagramSettings.GetNodePositionForInstrument(filter);
            Assert.Equal((320d, 140d, 150d, 80d), (position.PositionX, position.PositionY, position.Width, position.Height));
        }

        [Fact]
        public void FileWithAnotherRootElementIsReportedAsFailed()
        {
            string file = Path.Combine(directory, "not a setup.xml");
            // A well-formed XML file whose root element is MC_Rack_Setup instead of the expected
            // root.
            new XDocument(new XElement("MC_Rack_Setup", new XElement("Experiment", new XAttribute("Version", "1")))).Save(file);

            LoadResult loaded = new ExperimentSetupPersistance("SolneNorAnalyzer", "2.11.0.0").LoadFromXmlFile(file, directory);

            Assert.True(loaded.LoadFailed);
            Assert.Equal("wrong root, wrong file format", loaded.FailReason);
            // A failed load still gives an empty connection list rather than null.
            Assert.Empty(loaded.LoadedConnections);
        }

        [Fact]
        public void InstrumentThatNoPluginProvidesIsReportedAndItsConnectionsStillLoad()
        {
            // as the bootstrapper leaves the factory when no installed plug-in exports the instrument
            InstrumentFactory.GetInstrumentInstanceByPredicate = predicate => null;
            var control = new InstrumentControl();
            control.AddConnection(Connect(explorer, EnStreamType.Analog, EnStreamSpecificType.ElectrodeData, filter, Port.EnPortType.Input, EnStreamSpecificType.ElectrodeData, false));
            var persistance = new ExperimentSetupPersistance("SolneNorAnalyzer", "2.11.0.0");
            XDocument setup = persistance.CreateXDocumentFromExperiment("recording.msrd", "", control, new ExperimentDiagramSettings());
            // the element InstrumentBase.GetXmlString writes for the filter
            setup.Root.Element("Experiment").Element("Instruments").Add(
                new XElement("Instrument", new XAttribute("Version", "1"), XElement.Parse(filter.GetXmlString()), new XElement("InstrumentData"), new XElement("Settings")));
            string file = Path.Combine(directory, "filter.mexp");
            ExperimentSetupPersistance.WriteXmlToFile(setup, file);

            LoadResult loaded = persistance.LoadFromXmlFile(file, directory);

            Assert.False(loaded.LoadFailed);
            Assert.Empty(loaded.LoadedInstruments);
            // The message names the unique name and the Guid in lower case, as Guid.ToString
            // writes it.
            Assert.Equal("Cannot get instrument instance of OfflineFilterInstrument, 3dbec31a-9694-442a-9fd8-5752dadffed3", Assert.Single(loaded.FailedInstruments).Item1);
            // The connection to the filter still loads although the filter itself could not be
            // created.
            Assert.Equal("OfflineFilterInstrument", Assert.Single(loaded.LoadedConnections).InInstrument.UniqueName);
        }
    }
}
