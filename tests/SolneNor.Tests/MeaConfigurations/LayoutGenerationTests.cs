/*
 * Tests how MEA layouts are built: the default 60-electrode dummy grid, linear and multiwell
 * layouts made from headstage electrode lists, and predefined layouts read from the analyzer's
 * config folder and combined one array per headstage. Hardware IDs of each headstage start at a
 * fixed stride, here 64 or 60, so an ID can be traced back to its headstage and to its index
 * within it.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using Xunit;
using ElectrodeType = Branelor.MeaConfigurations.MeaElectrode.EnElectrodeType;

namespace SolneNor.Tests.MeaConfigurations
{
    public class LayoutGenerationTests
    {
        /// <summary>
        /// The channel count of each headstage is the number of electrode types given.
        /// </summary>
        private static List<(string serialNumber, int channels, List<ElectrodeType> enElectrodeTypes)> Headstages(
            params (string serialNumber, List<ElectrodeType> types)[] headstages)
        {
            return headstages.Select(h => (h.serialNumber, h.types.Count, h.types)).ToList();
        }

        [Fact]
        public void DummyLayoutIsThe60ElectrodeGridWithoutCorners()
        {
            MeaLayout layout = MeaLayout.GetDummyLayout("Layout not set");

            Assert.Equal(("Layout not set", "DummyID", 60), (layout.MeaName, layout.MeaID, layout.GetNumberOfRecordingElectrodes()));
            Assert.Null(layout.GetElectrodeFromRowCol(0, 0, 0));
            // Both corner positions of the 8 × 8 grid are empty.
            Assert.Null(layout.GetElectrodeFromRowCol(7, 7, 0));
            // names are column and row; hardware IDs count row by row: 6 in row 0, 8 in each of rows 1 to 3
            Assert.Equal("21", layout.GetElectrodeFromHardwareID(0).Name);
            // Row 0 takes IDs 0 to 5 and rows 1 to 3 take 6 to 29, so 30 is the first electrode of
            // row 4, in column 1: "15".
            Assert.Equal("15", layout.GetElectrodeFromHardwareID(30).Name);
            Assert.Equal("78", layout.GetElectrodeFromHardwareID(59).Name);
        }

        [Fact]
        public void HeadstagesGiveALinearAndAMultiwellLayout()
        {
            var recording = ElectrodeType.Recording;
            // The last argument is the ID stride: HS-B's electrodes start at hardware ID 64.
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                Headstages(("HS-A", new List<ElectrodeType> { recording, recording, recording, recording }),
                           ("HS-B", new List<ElectrodeType> { recording, ElectrodeType.Reference, recording })),
                out MultiLinearLayoutInfo multiLinear, 64);

            MeaLayout linear = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "W2100-", "Wireless", multiLinear, false);

            // Seven electrodes give "Linear7"; one is a reference, so six are recording
            // electrodes.
            Assert.Equal(("Linear7", "W2100-7", 1, 6), (linear.MeaID, linear.MeaName, linear.GetNumberOfArrays(), linear.GetNumberOfRecordingElectrodes()));
            Assert.Equal(new[] { 0, 1, 2, 3, 64, 65, 66 }, linear.GetElectrodeHardwareIDs());
            MeaElectrode b2 = linear.GetElectrodeFromHardwareID(65);
            // B_2 is HS-B's second electrode: ID 5 counts the four of HS-A first, and its offset
            // is HS-B's start of 64.
            Assert.Equal(("B_2", ElectrodeType.Reference, 5, 5, 0, 64), (b2.Name, b2.ElectrodeType, b2.ID, b2.GridRow, b2.GridColumn, b2.HardwareIDOffset));
            // 65 - 64 = 1, its index within HS-B.
            Assert.Equal(("HS-B", 1), (linear.GetSerialNumberForHWID(65), linear.GetHardwareIDWithoutOffset(65)));

            // With the last flag true, each headstage becomes an array of its own.
            MeaLayout multiwell = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "W2100-", "Wireless", multiLinear, true);

            Assert.True(multiwell.IsW2100Multiwell);
            Assert.Equal(2, multiwell.GetNumberOfArrays());
            Assert.Equal("HS-B", multiwell.GetArrayNameFromArrayIndex(1));
            Assert.Equal(new[] { 64, 65, 66 }, multiwell.GetHardwareIDsForArray(1));
            // Hardware ID 65 is in array 1, as electrode 1 of that array.
            Assert.Equal((1, 1), (multiwell.GetArrayFromHardwareID(65), multiwell.GetElectrodeIDForArray(1, 65)));
            Assert.Equal("B_2", multiwell.GetElectrodeFromRowCol(1, 0, 1).Name);
        }

        [Fact]
        public void PredefinedLayoutsAreCombinedOneArrayPerHeadstage()
        {
            var configuration = new DataSourceMeaConfiguration();
            Assert.True(configuration.Load(ConfigFolder.Mea2100(DeviceID.EnAdapterType.MEA60), ConfigFolder.Path).IsOK());
            List<ElectrodeType> sixtyRecording = Enumerable.Repeat(ElectrodeType.Recording, 60).ToList();
            MultiLinearLayoutInfo.CreateLayoutInfoFromHeadstageInfo(
                Headstages(("HS1", sixtyRecording), ("HS2", sixtyRecording)), out MultiLinearLayoutInfo multiLinear, 60);

            // Two MEA60 layouts are joined; the names get the total electrode count appended.
            MeaLayout combined = configuration.CombinePredefined(multiLinear, false, new List<string> { "MEA60", "MEA60" }, "Comb", "MEA", 60);

            // Each MEA60 has one reference electrode, so 120 electrodes hold 118 recording ones.
            Assert.Equal(("Comb120", "MEA120", 2, 120, 118),
                (combined.MeaName, combined.MeaID, combined.GetNumberOfArrays(), combined.GetNumberOfAllElectrodes(), combined.GetNumberOfRecordingElectrodes()));
            // hardware ID 90 is hardware ID 30 (electrode 15, the reference) of the second MEA
            MeaElectrode electrode = combined.GetElectrodeFromHardwareID(90);
            Assert.Equal(("15", 1, 4, 0, ElectrodeType.Reference),
                (electrode.Name, electrode.ArrayIndex, electrode.GridRow, electrode.GridColumn, electrode.ElectrodeType));
            Assert.Equal(1, combined.GetArrayFromHardwareID(90));
            // Though both headstages were listed with only recording electrodes, after combining
            // multiLinear reports hardware ID 90 as a reference.
            Assert.Equal(ElectrodeType.Reference, multiLinear.GetElectrodeTypeFromHardwareID(90));
        }
    }
}
