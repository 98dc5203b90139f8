using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalteLio.PluginManagement;
using NorneMex.Core.ExtensionDefinitions;
using Xunit;

namespace SolneNor.Tests.GalteLio
{
    /// <summary>
    /// The attribute of the 014 spike detector, as MEF reads it from a plug-in dll (an instrument class cannot be
    /// loaded here, so the declaration stands on a plain class; the host only reads the metadata until it creates one).
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineSpikeDetector", Description = "Offline spike detection instrument",
        DisplayName = "Spike Detector", DeviceCategory = "None", PaletteCategory = "Neuro", Guid = "4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037",
        OperationMode = "Analyzer", VersionMajor = 1, VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public",
        StatusTag = "Standard", Cardinality = "Multiple", BundleName = "MellaNo")]
    public class DeclaredSpikeDetector
    {
    }

    /// <summary>The attribute of the 014 filter.</summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineFilterInstrument", Description = "Offline filtering of raw data",
        DisplayName = "Filter", DeviceCategory = "None", PaletteCategory = "General", Guid = "3DBEC31A-9694-442A-9FD8-5752DADFFED3",
        OperationMode = "Analyzer", VersionMajor = 1, VersionMinor = 6, VersionPatchLevel = 0, VersionBuild = "0", ReleaseTag = "Public",
        StatusTag = "Standard", Cardinality = "Multiple", BundleName = "MellaNo")]
    public class DeclaredFilter
    {
    }

    /// <summary>A declaration the host refuses: its unique name has a space.</summary>
    [BranelorExtensionMetadata(UniqueName = "Offline Sweep Analyzer", DisplayName = "Sweep Analyzer", DeviceCategory = "None",
        PaletteCategory = "Neuro", Guid = "5C7E37A1-0F1B-4E0B-9F0A-2B8E3D4C5A61", OperationMode = "Analyzer", VersionMajor = 1,
        Cardinality = "Multiple")]
    public class DeclaredSweepAnalyzerWithSpace
    {
    }

    /// <summary>The folder of the executable; the bootstrapper is a singleton for the first executable path it is given.</summary>
    public sealed class ExecutableFolder : IDisposable
    {
        /// <summary>
        /// The folder is only named here; it is created when a test first asks for the
        /// bootstrapper.
        /// </summary>
        public string Directory { get; } = Path.Combine(Path.GetTempPath(), "SolneNorHost" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A fixture whose tests never called Bootstrapper() has no folder to delete.
            if (System.IO.Directory.Exists(Directory))
            {
                System.IO.Directory.Delete(Directory, true);
            }
        }
    }

    /// <summary>
    /// All tests of this class use the same executable folder, each lays out its Plugins folder first.
    /// </summary>
    [Collection("GalteLio plug-in host")]
    public class PluginDiscoveryTests : IClassFixture<ExecutableFolder>
    {
        private readonly string exeDirectory;
        private readonly string pluginDirectory;

        public PluginDiscoveryTests(ExecutableFolder folder)
        {
            exeDirectory = folder.Directory;
            pluginDirectory = Path.Combine(exeDirectory, "Plugins");
        }

        private InstrumentBootstrapper Bootstrapper()
        {
            Directory.CreateDirectory(exeDirectory);
            return InstrumentBootstrapper.GetInstance(Path.Combine(exeDirectory, "SolneNorAnalyzer.dll"), new List<string> { "ExplorerPlugins.dll" });
        }

        /// <summary>Puts the assembly into the Plugins folder under the name of the required plug-in file.</summary>
        private void LayOutPlugins(string assemblyAsExplorerPlugins)
        {
            // The fixture is shared, so the previous test's layout is removed first; with null, no
            // Plugins folder exists afterwards.
            if (Directory.Exists(pluginDirectory))
            {
                Directory.Delete(pluginDirectory, true);
            }

            if (assemblyAsExplorerPlugins != null)
            {
                Directory.CreateDirectory(pluginDirectory);
                // Any assembly can serve as the plug-in, as long as it is copied under the
                // required file name.
                File.Copy(assemblyAsExplorerPlugins, Path.Combine(pluginDirectory, "ExplorerPlugins.dll"));
            }
        }

        [Fact]
        public void DeclaredPluginsReachThePaletteGroupedByCategory()
        {
            // This test assembly carries the three Declared* attributes, so it is laid out as the
            // plug-in.
            LayOutPlugins(typeof(DeclaredSpikeDetector).Assembly.Location);
            var bootstrapper = Bootstrapper();

            var result = bootstrapper.Start(out string warning);

            Assert.True(result.IsOK(), result.Message);
            Assert.Null(warning);
            Assert.Equal(pluginDirectory, bootstrapper.PluginPath);

            // the analyzer's palette: analyzer instruments grouped by palette category
            var palette = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(e => e.OperationMode == "Analyzer");
            // The refused sweep analyzer would also be in "Neuro", so this category holds only the
            // spike detector.
            Assert.Equal(new[] { "General", "Neuro" }, palette.Item2.Keys);
            Assert.Equal("OfflineFilterInstrument", Assert.Single(palette.Item2["General"]).UniqueName);
            var detector = Assert.Single(palette.Item2["Neuro"]);
            Assert.Equal(("Spike Detector", "None", "4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037", 6),
                         (detector.DisplayName, detector.DeviceCategory, detector.Guid, detector.VersionMinor));

            // the refused declaration is reported with the reason
            var refused = Assert.Single(palette.Item1);
            // The reason names the declaration by its display name and ends with a newline.
            Assert.Equal("Sweep Analyzer: UniqueName contains invalid characters space or -\n", refused.Item1);
        }

        [Fact]
        public void MissingPluginFolderOrRequiredPluginFileFailsWithAMessage()
        {
            // The bootstrapper is obtained before the folder is laid out; each Start checks the
            // folder again.
            var bootstrapper = Bootstrapper();

            LayOutPlugins(null);
            var noFolder = bootstrapper.Start(out _);
            Assert.False(noFolder.IsOK());
            Assert.Equal("Plugin directory " + pluginDirectory + " not found", noFolder.Message);

            LayOutPlugins(null);
            // The folder exists but holds only a text file, so now the required plug-in file is
            // what is missing.
            Directory.CreateDirectory(pluginDirectory);
            File.WriteAllText(Path.Combine(pluginDirectory, "readme.txt"), "no plug-ins");
            var noRequiredFile = bootstrapper.Start(out _);
            Assert.False(noRequiredFile.IsOK());
            Assert.Equal("Plugin file not found:" + Path.Combine(pluginDirectory, "ExplorerPlugins.dll") + "\n", noRequiredFile.Message);
        }

        [Fact]
        public void PluginFileWithoutInstrumentsGivesAnEmptyPalette()
        {
            // an assembly that exports nothing
            LayOutPlugins(typeof(global::CaldaNor.ResultTuple).Assembly.Location);
            var bootstrapper = Bootstrapper();

            Assert.True(bootstrapper.Start(out _).IsOK());

            var palette = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(e => true);
            Assert.Empty(palette.Item1);
            Assert.Empty(palette.Item2);
            // When no plug-in exports the instrument, the factory returns null instead of
            // throwing.
            Assert.Null(InstrumentFactory.GetInstrumentInstanceOf("OfflineSpikeDetector", new Guid("4B890D2E-7DEA-422B-B7E1-DB5C0B8BA037")));
        }
    }
}
