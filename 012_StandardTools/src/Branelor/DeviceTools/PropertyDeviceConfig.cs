namespace Branelor.DeviceTools
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Xml;
    using YAXLib;

    /// <summary>
    /// Configuration of one adapter instance and virtual device, with lock masks derived from the
    /// virtual device and conversion to and from a flat DeviceConfiguration XML element.
    /// </summary>
    public class PropertyDeviceConfig
    {
        #region Fields

        /// <summary>
        /// Bounds VirtualDevice for the lock masks. 4 matches the four bit positions in each mask
        /// group, and a larger shift would spill into the next group.
        /// </summary>
        private const int MaxNumberOfVirtualDevices = 4;
        private const uint BRANELOR_LOCKMASK_MEA = 1;
        private const uint BRANELOR_LOCKMASK_STG = 16;
        private const uint BRANELOR_LOCKMASK_AUX1 = 256;
        private const uint BRANELOR_LOCKMASK_AUX2 = 4096;

        // value to indicate non available numerical property
        public const string NAString = "N/A";

        // value to indicate a string property that is not available in the convention based name of the DLL
        public const string NameConformingNotAvailableString = "NA";

        #endregion Fields

        #region Properties

        /// <summary>Gets or sets the type of the adapter.</summary>
        public DeviceID.EnAdapterType AdapterType { get; set; }

        /// <summary>Gets or sets the index of the instance.</summary>
        public int InstanceIndex { get; set; }

        /// <summary>
        /// Gets or sets the virtual device within one adapter. Headstage 1 is set to 0, headstage 2 to 1, headstage 3 to 2
        /// and headstage 4 to 3.
        /// </summary>
        public int VirtualDevice { get; set; }

        /// <summary>Gets or sets the consecutive headstage index.</summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        public int ConsecutiveHeadstageIndex { get; set; }

        /// <summary>Gets or sets the headstage connector index.</summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Error)]
        public int HeadstageConnectorIndex { get; set; }

        /// <summary>Gets or sets the channel count headstage 1.</summary>
        public int ChannelCountHS1 { get; set; }

        /// <summary>Gets or sets the channel count headstage 2.</summary>
        public int ChannelCountHS2 { get; set; }

        /// <summary>Gets the channel count data source processor.</summary>
        public int ChannelCountDSP { get; private set; }

        /// <summary>Gets or sets the channel count interface (independent of DSP).</summary>
        public int ChannelCountIF { get; set; }

        /// <summary>
        /// Gets or sets the number virtual devices configuration. If more devices are connected to the interface than maximal virtual
        /// devices are configured, one interface is used.
        /// </summary>
        public byte NumVirtualDevicesConfiguration { get; set; }

        /// <summary>Gets or sets the headstage id.</summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Error, DefaultValue = DeviceID.EnHeadstageId.DeviceNotConnected)]
        public DeviceID.EnHeadstageId HeadstageId { get; set; }

        /// <summary>Gets the lock mask data source.</summary>
        public uint LockMaskDataSource
        {
            get
            {
                if (VirtualDevice < MaxNumberOfVirtualDevices)
                {
                    // The four base masks sit in separate 4-bit groups (1, 16, 256, 4096).
                    // Shifting by a virtual device of 0 to 3 stays inside its group. For example,
                    // VirtualDevice 2 gives 4 here, 64 for STG, 1024 for AUX1 and 16384 for AUX2.
                    return BRANELOR_LOCKMASK_MEA << VirtualDevice;
                }
                // For a virtual device of 4 or more every bit is set, so the mask covers all
                // groups rather than a single device.
                return uint.MaxValue;
            }
        }

        /// <summary>Gets the lock mask stg.</summary>
        public uint LockMaskStg
        {
            get
            {
                if (VirtualDevice < MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_STG << VirtualDevice;
                }
                return uint.MaxValue;
            }
        }

        public uint LockMaskAuxDevice1
        {
            get
            {
                if (VirtualDevice < MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_AUX1 << VirtualDevice;
                }
                return uint.MaxValue;
            }
        }

        public uint LockMaskAuxDevice2
        {
            get
            {
                if (VirtualDevice < MaxNumberOfVirtualDevices)
                {
                    return BRANELOR_LOCKMASK_AUX2 << VirtualDevice;
                }
                return uint.MaxValue;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Null, empty or "N/A" map to NotApplicable. Other text goes to Enum.Parse, which is
        /// case-sensitive, accepts numeric strings and throws ArgumentException for unknown names.
        /// </summary>
        public static DeviceID.EnAdapterType GetAdapterTypeFromString(string adapterTypeString)
        {
            // attempt to parse device type
            if (string.IsNullOrEmpty(adapterTypeString))
            {
                return DeviceID.EnAdapterType.NotApplicable;
            }
            if (adapterTypeString == NAString)
            {
                return DeviceID.EnAdapterType.NotApplicable;
            }
            return (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
        }

        public void SetAdapterTypeFromString(string adapterTypeString)
        {
            // attempt to parse device type
            if (string.IsNullOrEmpty(adapterTypeString))
            {
                AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }
            if (adapterTypeString == NAString)
            {
                AdapterType = DeviceID.EnAdapterType.NotApplicable;
                return;
            }
            // If parsing throws, AdapterType keeps its previous value.
            AdapterType = (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), adapterTypeString);
        }

        /// <summary>Returns the convention based string representation of the adapter type.</summary>
        /// <returns>The convention based string representation of the adapter type.</returns>
        public string GetAdapterTypeString()
        {
            // Types without a convention name return "N/A", which GetAdapterTypeFromString reads
            // back as NotApplicable. MEA32, MEA2x32 and WirelessTestAdapter therefore do not
            // survive a round trip through this string.
            switch (AdapterType)
            {
                case DeviceID.EnAdapterType.MEA60:
                case DeviceID.EnAdapterType.MEA2x60:
                case DeviceID.EnAdapterType.MEA120:
                case DeviceID.EnAdapterType.MEA252:
                case DeviceID.EnAdapterType.MEA_2_252_2:
                case DeviceID.EnAdapterType.MEA_2_252_2_6Well:
                case DeviceID.EnAdapterType.MEA_2_252_2_9Well:
                case DeviceID.EnAdapterType.MEA_2_252_2_Test:
                case DeviceID.EnAdapterType.Ci4600Intan:
                case DeviceID.EnAdapterType.None:
                case DeviceID.EnAdapterType.Multiwell96:
                case DeviceID.EnAdapterType.Unknown:
                    return AdapterType.ToString();

                case DeviceID.EnAdapterType.MEA_AlternateGain_1:
                case DeviceID.EnAdapterType.MEA_AlternateGain_2:
                case DeviceID.EnAdapterType.MEA_AlternateGain_3:
                case DeviceID.EnAdapterType.MEA_AlternateGain_4:
                case DeviceID.EnAdapterType.MEA_AlternateGain_5:
                case DeviceID.EnAdapterType.MEA_AlternateGain_6:
                    return AdapterType.ToString();

                case DeviceID.EnAdapterType.MEA32:
                case DeviceID.EnAdapterType.MEA2x32:
                case DeviceID.EnAdapterType.WirelessTestAdapter:
                case DeviceID.EnAdapterType.NotApplicable:
                    return NAString;

                default:
                    return NAString;
            }
        }

        /// <summary>Initializes a new instance of the <see cref="PropertyDeviceConfig" /> class.</summary>
        public PropertyDeviceConfig()
        {
            // ChannelCountDSP has a private setter, so apart from this constructor only Copy and
            // FromXml2 change it.
            ChannelCountDSP = 0;
            ChannelCountIF = 4;
            AdapterType = DeviceID.EnAdapterType.NotApplicable;
        }

        /// <summary>
        /// Returns a copy of this instance object.
        /// </summary>
        /// <returns>Copy of this instance object.</returns>
        public PropertyDeviceConfig Copy()
        {
            // All members are value types, so the copy shares no state with this instance.
            return new PropertyDeviceConfig()
            {
                AdapterType = this.AdapterType,
                ChannelCountDSP = this.ChannelCountDSP,
                ChannelCountHS1 = this.ChannelCountHS1,
                ChannelCountHS2 = this.ChannelCountHS2,
                ChannelCountIF = this.ChannelCountIF,
                NumVirtualDevicesConfiguration = this.NumVirtualDevicesConfiguration,
                InstanceIndex = this.InstanceIndex,
                VirtualDevice = this.VirtualDevice,
                ConsecutiveHeadstageIndex = this.ConsecutiveHeadstageIndex,
                HeadstageConnectorIndex = this.HeadstageConnectorIndex,
                HeadstageId = this.HeadstageId
            };
        }

        #region ToXContainerCommunication

        /// <summary>Gets the XML string for this object.</summary>
        /// <returns>The XML string.</returns>
        public string GetXmlString()
        {
            StringBuilder sb = new StringBuilder();
            // The writer must be disposed before sb is read, because disposal flushes the buffered
            // output into the builder.
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings {  Indent = true, OmitXmlDeclaration = true }))
            {
                ToXml(writer);
            }
            return (sb.ToString());
        }

        /// <summary>Initializes from XML string.</summary>
        /// <param name="xmlString">The XML string.</param>
        public void FromXmlString(string xmlString)
        {
            // GetBytes throws for a null string. No XML declaration is needed, since FromXml2
            // starts at the first content node.
            using (XmlReader reader = XmlReader.Create(new MemoryStream(UTF8Encoding.UTF8.GetBytes(xmlString))))
            {
                FromXml2(reader);
            }
        }

        internal void ToXml(XmlWriter writer)
        {
            // These element names must match the ones checked in FromXml2. A property added to the
            // class needs an entry here, in FromXml2 and in Copy.
            writer.WriteStartElement("DeviceConfiguration");

            writer.WriteElementString("AdapterType", AdapterType.ToString());
            writer.WriteElementString("InstanceIndex", InstanceIndex.ToString());
            writer.WriteElementString("VirtualDevice", VirtualDevice.ToString());
            writer.WriteElementString("ConsecutiveHeadstageIndex", ConsecutiveHeadstageIndex.ToString());
            writer.WriteElementString("HeadstageConnectorIndex", HeadstageConnectorIndex.ToString());
            writer.WriteElementString("ChannelCountHS1", ChannelCountHS1.ToString());
            writer.WriteElementString("ChannelCountHS2", ChannelCountHS2.ToString());
            writer.WriteElementString("ChannelCountDSP", ChannelCountDSP.ToString());
            writer.WriteElementString("ChannelCountIF", ChannelCountIF.ToString());
            writer.WriteElementString("NumVirtualDevicesConfiguration", NumVirtualDevicesConfiguration.ToString());
            writer.WriteElementString("HeadstageId", HeadstageId.ToString());

            writer.WriteEndElement();
        }

        internal void FromXml2(XmlReader reader)
        {
            // Skips the declaration, comments and whitespace so the loop starts from the
            // DeviceConfiguration start element.
            reader.MoveToContent();

            // Read all elements.
            while (reader.Read())
            {
                // Exit loop if the end of the DeviceConfiguration element is reached.
                if ((reader.NodeType == System.Xml.XmlNodeType.EndElement)
                    && (reader.Name == "DeviceConfiguration"))
                {
                    break; // Stop XML reading
                }

                // Extract configuration values from subelements of DeviceConfiguration.
                if ((reader.NodeType == System.Xml.XmlNodeType.Element) && (!reader.IsEmptyElement))
                {
                    if (reader.Name == "AdapterType")
                    {
                        // ReadString leaves the reader on this element's end tag, whose name
                        // matches none of the other checks. Only one field is set per element, and
                        // the next Read moves past it.
                        AdapterType =  (DeviceID.EnAdapterType)Enum.Parse(typeof(DeviceID.EnAdapterType), reader.ReadString());
                    }
                    if (reader.Name == "InstanceIndex")
                    {
                        this.InstanceIndex = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "VirtualDevice")
                    {
                        this.VirtualDevice = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ConsecutiveHeadstageIndex")
                    {
                        this.ConsecutiveHeadstageIndex = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "HeadstageConnectorIndex")
                    {
                        this.HeadstageConnectorIndex = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountHS1")
                    {
                        this.ChannelCountHS1 = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountHS2")
                    {
                        this.ChannelCountHS2 = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountDSP")
                    {
                        this.ChannelCountDSP = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "ChannelCountIF")
                    {
                        this.ChannelCountIF = int.Parse(reader.ReadString());
                    }
                    if (reader.Name == "NumVirtualDevicesConfiguration")
                    {
                        // byte.Parse throws OverflowException for values above 255. Any parse
                        // failure ends the read with the fields parsed so far already overwritten.
                        this.NumVirtualDevicesConfiguration = byte.Parse(reader.ReadString());
                    }
                    if (reader.Name == "HeadstageId")
                    {
                        this.HeadstageId = (DeviceID.EnHeadstageId)Enum.Parse(typeof(DeviceID.EnHeadstageId), reader.ReadString());
                    }
                }
            }
        }
        #endregion ToXContainerCommunication

        #endregion Methods
    }
}
