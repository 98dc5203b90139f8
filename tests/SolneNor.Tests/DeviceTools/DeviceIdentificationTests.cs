/*
 * Tests how a DeviceID is classified by its vendor and product id, and how it converts to and from
 * a name conforming string and XML. Test IDs come from CreateTestID or CreateWpa8, get adapter
 * settings on their PropDeviceConfig, and are compared after each conversion both for equality and
 * field by field.
 */
using Branelor.DeviceTools;
using Xunit;

namespace SolneNor.Tests.DeviceTools
{
    public class DeviceIdentificationTests
    {
        /// <summary>
        /// Vendor id used for every device the tests expect to be recognised; the test with vendor
        /// 0xABCD and the same product id shows that the product id alone does not make
        /// IsMea21Device true.
        /// </summary>
        private const ushort BranelorVendor = 0x1E26;

        [Fact]
        public void DeviceIsIdentifiedAndItsIdRoundTripsThroughNameAndXml()
        {
            DeviceID id = DeviceID.CreateTestID("MEA2100", "MEA2100-System", "12345-A", BranelorVendor, 0xC541, 1);
            id.PropDeviceConfig.AdapterType = DeviceID.EnAdapterType.MEA2x60;
            id.PropDeviceConfig.NumVirtualDevicesConfiguration = 2;

            Assert.True(id.IsMea21Device());
            Assert.True(id.IsMeaLayoutDevice());
            Assert.False(id.IsScuDevice());
            // The second ID differs in its serial suffix (-B instead of -A) and its last argument,
            // yet counts as the same interface board.
            Assert.True(id.IsSameIFB(DeviceID.CreateTestID("MEA2100", "MEA2100-System", "12345-B", BranelorVendor, 0xC541, 0)));
            // MEA21 image, 2x60 adapter, second MEA (virtual device 1), first interface board (-A)
            Assert.Equal("MEA21_2x60_B_1", id.GetImageFileNameWithoutExtension());

            // VID, PID, serial, virtual device, adapter, number of virtual devices, multi instance, selected serial, name, version
            string name = id.ToNameConformingString(null);
            // VID 1E26 and PID C541 are written in hex directly before the serial, hyphens become
            // underscores (12345-A as 12345_A, MEA2100-System as MEA2100_System), and fields are
            // joined by double underscores.
            Assert.Equal("1E26C54112345_A__1__MEA2x60__2__0__S__MEA2100_System__V1", name);
            DeviceID fromName = DeviceID.FromNameConformingString(name);
            Assert.Equal(id, fromName);
            // Parsing restores the hyphen, because the serial reads back as 12345-A.
            Assert.Equal("12345-A", fromName.SerialNumber);
            Assert.Equal(DeviceID.EnAdapterType.MEA2x60, fromName.PropDeviceConfig.AdapterType);
            Assert.Equal(2, fromName.PropDeviceConfig.NumVirtualDevicesConfiguration);

            var fromXml = new DeviceID();
            fromXml.FromXmlString(id.GetXmlString());
            Assert.Equal(id, fromXml);
            // The XML also carries values that CreateTestID fills in itself, namely the
            // manufacturer, the hardware version and the bus type.
            Assert.Equal(("BRANELOR", "MEA2100", "MEA2100-System", "hwVersion", DeviceID.EnBranelorBusType.BRANELOR_ANY_BUS),
                (fromXml.Manufacturer, fromXml.ProductName, fromXml.DeviceName, fromXml.HwVersion, fromXml.BusType));
            Assert.Equal(DeviceID.EnAdapterType.MEA2x60, fromXml.PropDeviceConfig.AdapterType);
            Assert.Equal(2, fromXml.PropDeviceConfig.NumVirtualDevicesConfiguration);
        }

        [Fact]
        public void DeviceKindIsTakenFromVendorAndProductId()
        {
            Assert.False(DeviceID.CreateTestID("MEA2100", "MEA2100", "12345-A", 0xABCD, 0xC541, 0).IsMea21Device());

            DeviceID betaScreen = DeviceID.CreateTestID("BetaScreen", "BetaScreen", "12345-A", BranelorVendor, 0xC547, 0);
            Assert.True(betaScreen.IsBetaScreenDevice());
            Assert.True(betaScreen.IsScuDevice());
            // SCU devices always have a headstage; other devices only with an adapter
            Assert.True(betaScreen.IsHeadstageConnected());
            Assert.False(DeviceID.CreateTestID("MEA2100", "MEA2100", "12345-A", BranelorVendor, 0xC541, 0).IsHeadstageConnected());
        }

        [Fact]
        public void DeviceWithoutAdapterKeepsItThroughTheNameConformingString()
        {
            DeviceID wpa8 = DeviceID.CreateWpa8("W1234", 0);

            string name = wpa8.ToNameConformingString(null);

            // Without an adapter, the adapter field is written as NA; the serial W1234 has no
            // hyphen and appears unchanged after the hex VID 1E26 and PID C580.
            Assert.Equal("1E26C580W1234__0__NA__0__0__S__WPA8Device__V1", name);
            Assert.Equal(DeviceID.EnAdapterType.NotApplicable, DeviceID.FromNameConformingString(name).PropDeviceConfig.AdapterType);
            // ToString gives the device name followed by the serial in parentheses.
            Assert.Equal("WPA8Device (W1234)", wpa8.ToString());
        }
    }
}
