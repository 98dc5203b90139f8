/*
 * Checks that DataSourceMeaConfiguration, loaded for a device ID from a configuration folder,
 * answers its layout lookups and default queries with the device's MEA layout. It also checks that
 * the static loader reads one layout file on its own. Failures are provoked three ways: by naming
 * a layout file absent from the folder, by passing a device ID the configuration does not list,
 * and by passing a folder without the device configuration file. The last test copies the folder
 * to a temporary directory and rewrites its device configuration, so layout usage and an unlisted
 * layout file can be tested without changing the shared folder.
 */
using System.IO;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;
using Xunit;
using Usage = Branelor.MeaConfigurations.DataSourceMeaConfiguration.EnLayoutUsage;

namespace SolneNor.Tests.MeaConfigurations
{
    public class LayoutLoadingTests
    {
        [Fact]
        public void LayoutsOfTheDeviceAreLoadedFromTheConfigFolder()
        {
            var configuration = new DataSourceMeaConfiguration();

            // Load fills the configuration's state, and every query below reads it, so it has to
            // run first.
            DeviceResult result = configuration.Load(ConfigFolder.Mea2100(DeviceID.EnAdapterType.MEA60), ConfigFolder.Path);

            // Passing result.Message as the assertion message puts the loader's reason into the
            // test output when loading fails.
            Assert.True(result.IsOK(), result.Message);
            MeaLayout mea60 = configuration.GetPredefinedMeaLayoutFromID("MEA60");
            // The layout has 60 electrodes in all, and 59 of them count as recording electrodes.
            Assert.Equal(("60 Electrode MEA", "MEA", 60, 59),
                (mea60.MeaName, mea60.ArrayTypeName, mea60.GetNumberOfAllElectrodes(), mea60.GetNumberOfRecordingElectrodes()));
            // Assert.Same checks reference identity, so each default query must return the layout
            // instance held by the configuration rather than a newly built copy.
            Assert.Same(mea60, configuration.GetDefaultMeaLayout());
            Assert.Same(mea60, configuration.GetDefaultMeaLayout(DeviceID.EnAdapterType.MEA60, 60));
            Assert.Same(mea60, configuration.GetDefaultLayoutLayout());
            Assert.Same(mea60, configuration.GetDefaultLayoutForChannels(60));
            // With only a MEA layout listed, the linear queries answer with null or an empty list
            // instead of failing.
            Assert.Null(configuration.GetDefaultLinearLayout());
            Assert.Null(configuration.GetPredefinedMeaLayoutFromID("MEA120"));
            // The device configuration lists MEA60 with LayoutUsage="Release", as the search
            // string in the third test shows, so a Release query offers it.
            Assert.Equal(new[] { "MEA60" }, configuration.GetAvailableMeaIDs(Usage.Release).Select(m => m.meaId));
            Assert.Equal(new[] { "MEA60" }, configuration.GetAvailableLayoutMeaIDs(Usage.Release).Select(m => m.meaId));
            Assert.Empty(configuration.GetAvailableLinearMeaIDs(Usage.Release));
            // The channel-count lookup matches 60 exactly, so asking for 120 finds nothing.
            Assert.Equal(new[] { "MEA60" }, configuration.GetAvailableMeaIDsForChannels(60).Select(m => m.meaId));
            Assert.Empty(configuration.GetAvailableMeaIDsForChannels(120));

            // The static loader works only from the folder and the ID, reading the file named
            // after the ID (MEA60 gives MEA60.xml), and does not depend on the loaded
            // configuration.
            ResultTuple single = DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(ConfigFolder.Path, "MEA60", out MeaLayout fromFile);
            Assert.True(single.IsOK(), single.Message);
            Assert.Equal(("MEA60", 60), (fromFile.MeaID, fromFile.GetNumberOfAllElectrodes()));
        }

        [Fact]
        public void MissingLayoutFileUnknownDeviceOrMissingConfigurationIsAFailedResult()
        {
            ResultTuple missingLayout = DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(ConfigFolder.Path, "MEA120", out _);
            Assert.False(missingLayout.IsOK());
            // The failure message names the file it looked for.
            Assert.Contains("MEA120.xml", missingLayout.Message);

            DeviceID w2100 = DeviceID.CreateTestID("W2100", "W2100", "12345-A", 0x1E26, 0xC588, 0);
            DeviceResult unknownDevice = new DataSourceMeaConfiguration().Load(w2100, ConfigFolder.Path);
            Assert.False(unknownDevice.IsOK());
            // The two hex values given to CreateTestID show up in the message as "(1E26,C588)", so
            // an unlisted device is reported by those two values.
            Assert.Contains("Device (1E26,C588) not found", unknownDevice.Message);

            DeviceResult noConfiguration = new DataSourceMeaConfiguration().Load(
                ConfigFolder.Mea2100(DeviceID.EnAdapterType.MEA60), Path.Combine(ConfigFolder.Path, "missing"));
            Assert.False(noConfiguration.IsOK());
            // A nonexistent folder ends in a message naming the device configuration file, not in
            // an exception.
            Assert.EndsWith("BranelorDeviceConfiguration.xml not found", noConfiguration.Message);
        }

        [Fact]
        public void LayoutUsageDecidesWhichLayoutsAreOfferedAndMissingMeaIdsAreReported()
        {
            // The GUID gives each run its own folder, and the finally block deletes it recursively
            // even when an assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), "SolneNorLayouts_" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                File.Copy(Path.Combine(ConfigFolder.Path, "MEA60.xml"), Path.Combine(folder, "MEA60.xml"));
                // The replacement turns MEA60's Release entry into an Experimental one and adds a
                // MEA256 entry without a LayoutUsage attribute and with no MEA256.xml beside it.
                // If the search text is not found, Replace leaves the file unchanged and the
                // assertions below fail.
                string deviceConfiguration = File.ReadAllText(Path.Combine(ConfigFolder.Path, "BranelorDeviceConfiguration.xml"))
                    .Replace("<MeaID LayoutUsage=\"Release\">MEA60</MeaID>",
                             "<MeaID LayoutUsage=\"Experimental\">MEA60</MeaID><MeaID>MEA256</MeaID>");
                File.WriteAllText(Path.Combine(folder, "BranelorDeviceConfiguration.xml"), deviceConfiguration);
                var configuration = new DataSourceMeaConfiguration();

                DeviceResult result = configuration.Load(ConfigFolder.Mea2100(DeviceID.EnAdapterType.MEA60), folder);

                // Load reports the missing MEA256.xml as a failure, yet the queries below show
                // that MEA60 is still loaded.
                Assert.False(result.IsOK());
                Assert.Contains("MEA256.xml", result.Message);
                Assert.Empty(configuration.GetAvailableMeaIDs(Usage.Release));
                Assert.Equal(new[] { "MEA60" }, configuration.GetAvailableMeaIDs(Usage.Experimental).Select(m => m.meaId));
                // TestMode also offers the layout marked Experimental, while Custom offers none.
                Assert.Equal(new[] { "MEA60" }, configuration.GetAvailableMeaIDs(Usage.TestMode).Select(m => m.meaId));
                Assert.Empty(configuration.GetAvailableMeaIDs(Usage.Custom));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
