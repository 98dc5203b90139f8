namespace Branelor.DeviceTools
{
    public class DeviceUsbInfo
    {
        /// <summary>
        /// Gets/Sets the negotiated speed between the Host and the Device
        /// </summary>
        public int DeviceSpeed { get; set; }

        /// <summary>
        /// Gets/Sets the enumeration speed of the device which can be in
        /// some cases higher than the enumeration speed (one Case: MEA BioCam).
        /// </summary>
        public int EnumerationSpeed { get; set; }

        /// <summary>
        /// Gets/Sets the name of the root hub
        /// </summary>
        public string RootHubName { get; set; }

        /// <summary>
        /// Gets/Sets the name of the root hub vendor
        /// </summary>
        public string RootHubVendorName { get; set; }

        /// <summary>
        /// Gets/Sets the vendor enum of the USB adapter hardware
        /// </summary>
        public int UsbVendorIdEnum { get; set; }

        public DeviceUsbInfo()
        {
            // -1 marks the enumeration speed as not yet known. The other ints start at 0 and the
            // names start as null.
            EnumerationSpeed = -1;
        }

        /// <summary>
        /// Copies every property, including an unset -1 speed. A null other throws
        /// NullReferenceException.
        /// </summary>
        public static DeviceUsbInfo Clone(DeviceUsbInfo other)
        {
            DeviceUsbInfo clon = new DeviceUsbInfo();
            clon.DeviceSpeed = other.DeviceSpeed;
            clon.EnumerationSpeed = other.EnumerationSpeed;
            clon.RootHubName = other.RootHubName;
            clon.RootHubVendorName = other.RootHubVendorName;
            clon.UsbVendorIdEnum = other.UsbVendorIdEnum;

            return clon;
        }

        public DeviceUsbInfo Copy()
        {
            // Same result as Clone, written as an instance method. The name strings are shared,
            // which is fine because strings are immutable.
            return new DeviceUsbInfo()
            {
                DeviceSpeed = this.DeviceSpeed,
                EnumerationSpeed = this.EnumerationSpeed,
                RootHubName = this.RootHubName,
                RootHubVendorName = this.RootHubVendorName,
                UsbVendorIdEnum = this.UsbVendorIdEnum,
            };
        }
    }
}
