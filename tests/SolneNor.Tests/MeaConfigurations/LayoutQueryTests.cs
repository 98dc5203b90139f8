/*
 * Loads the MEA60 layout from the shared configuration folder and checks electrode lookups by
 * hardware ID, grid position and name, as well as the display grid built from the layout. It also
 * checks a round trip through the layout's own XML string, and the failed result when that XML
 * lacks an element.
 */
using System.Linq;
using Branelor.MeaConfigurations;
using CaldaNor;
using Xunit;

namespace SolneNor.Tests.MeaConfigurations
{
    public class LayoutQueryTests
    {
        /// <summary>
        /// Each test calls this helper, so each gets a layout object of its own through the static
        /// loader.
        /// </summary>
        private static MeaLayout Mea60()
        {
            DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(ConfigFolder.Path, "MEA60", out MeaLayout layout);
            return layout;
        }

        [Fact]
        public void ElectrodesAreFoundByHardwareIdPositionAndName()
        {
            MeaLayout layout = Mea60();

            // electrode 15 (column 1, row 5) is electrode ID 30 with the standard routing to hardware ID 30
            MeaElectrode reference = layout.GetElectrodeFromRowCol(4, 0, 0);
            Assert.Equal(("15", 30, 30, MeaElectrode.EnElectrodeType.Reference), (reference.Name, reference.ID, reference.HardwareID, reference.ElectrodeType));
            Assert.Same(reference, layout.GetElectrodeFromHardwareID(30));
            // With a single array at index 0 and standard routing, electrode ID and hardware ID
            // are the same number: 30 gives 30 and 30.
            Assert.Equal((30, 30, 0), (layout.GetElectrodeIDForArray(0, 30), layout.GetHardwareID(0, 30), layout.GetArrayFromHardwareID(30)));
            Assert.Equal("87", layout.GetNameFromElectrodeId(53, 0));
            Assert.Equal("60 Electrode MEA", layout.GetArrayNameFromArrayIndex(0));
            // No electrode has hardware ID 60, so the lookups answer with null, -1 and "N/A"
            // instead of throwing.
            Assert.Null(layout.GetElectrodeFromHardwareID(60));
            Assert.Equal(-1, layout.GetArrayFromHardwareID(60));
            Assert.Equal("N/A", layout.GetNameFromElectrodeId(60, 0));

            DisplayElectrodeArrayLayout display = layout.GetDisplayElectrodeArrayLayout(0);
            // The display grid is 8 by 8, which makes 64 cells for 60 electrodes, so some cells
            // hold no electrode.
            Assert.Equal((60, 8, 8), (display.Count, display.DisplayLayoutRows, display.DisplayLayoutColumns));
            Assert.Equal(30, display.GetHwIDFromRowColumn(4, 0));
            // Cell (0, 0) is one of the empty cells and gives -1.
            Assert.Equal(-1, display.GetHwIDFromRowColumn(0, 0));
            // GetLayoutGridSize gives (7, 7) even though the grid has 8 rows and 8 columns.
            Assert.Equal(System.Tuple.Create(7, 7), display.GetLayoutGridSize());
            // The display-name array is indexed by hardware ID, so entry 30 is electrode "15".
            Assert.Equal("15", display.GetChannelDisplayNames(false)[30]);
        }

        [Fact]
        public void LayoutRoundTripsThroughItsXmlString()
        {
            MeaLayout layout = Mea60();

            ResultTuple result = MeaLayout.FromXmlString(layout.GetXmlString(), out MeaLayout copy);

            Assert.True(result.IsOK(), result.Message);
            Assert.Equal((layout.MeaID, layout.MeaName, layout.ArrayTypeName, 8, 8), (copy.MeaID, copy.MeaName, copy.ArrayTypeName, copy.DisplayGridRows(0), copy.DisplayGridColumns(0)));
            // Electrodes are compared in sequence, field by field, so their order must survive the
            // round trip as well.
            Assert.Equal(layout.electrodes.Select(e => (e.HardwareID, e.ID, e.Name, e.GridRow, e.GridColumn, e.ElectrodeType, e.ArrayIndex)),
                         copy.electrodes.Select(e => (e.HardwareID, e.ID, e.Name, e.GridRow, e.GridColumn, e.ElectrodeType, e.ArrayIndex)));
            Assert.Equal((30, "15"), (copy.GetElectrodeIDForArray(0, 30), copy.GetElectrodeFromRowCol(4, 0, 0).Name));
        }

        [Fact]
        public void LayoutXmlWithoutAnElementIsAFailedResult()
        {
            // Removing the MeaName element makes the XML otherwise valid but incomplete.
            string xml = Mea60().GetXmlString().Replace("<MeaName>60 Electrode MEA</MeaName>", string.Empty);

            ResultTuple result = MeaLayout.FromXmlString(xml, out MeaLayout copy);

            Assert.False(result.IsOK());
            // The failed result names the missing element, and the out parameter is left null
            // instead of holding a half-built layout.
            Assert.Equal("Missing element in XML file: MeaName", result.Message);
            Assert.Null(copy);
        }
    }
}
