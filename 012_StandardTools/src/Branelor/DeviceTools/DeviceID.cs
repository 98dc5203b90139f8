/*
 * Describes one attached acquisition device: its USB or PCI identity, serial number, adapter and
 * virtual-device configuration, and optional multi-headstage settings. Most queries are read-only
 * checks on the vendor and product IDs, combined with serial suffixes such as "-A"/"-B" and
 * PropDeviceConfig.VirtualDevice, to classify the device and work out indices, names and available
 * features. ToNameConformingString and FromNameConformingString turn the identity into a
 * "__"-separated key and back, and that key feeds the equality helpers. Write/Read and their
 * string wrappers store the same identity as XML. Read also rewrites some ME2100 channel counts
 * after parsing. Many members dereference PropDeviceConfig, so it must be set before they are
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using CaldaNor;

namespace Branelor.DeviceTools
{
    public class DeviceID : IEquatable<DeviceID>
    {
        /// <summary>
        /// Placeholder for text fields with no known value; FromNameConformingString also maps the
        /// "NA" adapter token back to it.
        /// </summary>
        private const string UnavailableString = "N/A";

        #region Enumerations
        
        /// <summary>
        /// Numeric headstage codes; FromHeadstageID casts these values directly into
        /// EnScuHeadstageId, so the numbers themselves carry the meaning.
        /// </summary>
        public enum EnHeadstageId
        {
            DeviceNotConnected = 0,
            DeviceMea21 = 2,
            DeviceMultiwell = 4,
            DeviceTbsiDacq = 7,
            DeviceCmosMea = 9,
            Me2100SignalCollectorUnit = 12,
            Mea2100_256 = 15,
            DeviceW2100WirelessReceiver = 17,
            DeviceW2100WirelessReceiverAnalog = 18,
            DeviceLIH30ADCCtrl = 0x42,
            DeviceHasNoHeadstage = 0x1000
        }
        
        public enum EnAllFpgaDeviceId
        {
            DeviceNotConnected = 0
        }
        
        /// <summary>
        /// The default value 0 is BRANELOR_UNDEFINED_BUS, which is what the parameterless
        /// constructor leaves in BusType.
        /// </summary>
        public enum EnBranelorBusType
        {
            BRANELOR_ANY_BUS = -1,
            BRANELOR_UNDEFINED_BUS = 0,
            BRANELOR_USB_BUS = 1,
            BRANELOR_PCI_BUS = 2
        }
        
        public enum EnScuHeadstageId
        {
            NotConnected = 0,
            Me2100 = 13,
            Mea2100Lp = 19,
            Mea2100Betascreen = 20,
            Me2100MuPa32 = 21,
            HasNoHs = 0x1000
        }

        /// <summary>
        /// MEA252 and MEA256 share the value 8, so a stored or cast 8 cannot tell them apart, and
        /// converting 8 to a name gives only one of the two.
        /// </summary>
        public enum EnAdapterType
        {
            None = 0,
            MEA60 = 1,
            MEA2x60 = 2,
            MEA120 = 3,
            MEA32 = 4,
            MEA2x32 = 5,
            Multiwell96 = 6,
            WirelessTestAdapter = 7,
            MEA252 = 8,
            MEA256 = 8, 
            MEA_2_252_2 = 9,
            MEA_2_252_2_6Well = 10, // MEA 2x 3x2 (252 Pin 6 Well configuration device)
            MEA_2_252_2_9Well = 11, // MEA 2x 3x3 (252 Pin 9 Well configuration device)
            MEA_2_252_2_Test = 12,  // MEA 2x extern Testbox Configuration ,
            MEA_AlternateGain_1 = 13,
            MEA_AlternateGain_2 = 14,
            MEA_AlternateGain_3 = 15,
            MEA_AlternateGain_4 = 16,
            MEA_AlternateGain_5 = 17,
            MEA_AlternateGain_6 = 18,
            Ci4600Intan = 20,

            /// <summary>
            /// The TBSI entries start at 1000, well clear of the MEA adapter values below 100.
            /// </summary>
            TBSI5 = 1000,
            TBSI16 = 1001,
            TBSI32 = 1002,
            TBSI64 = 1003,
            TBSI128 = 1004,
            TBSI256 = 1005,

            Unknown = 9998,     // unknown device configuration detected
            NotApplicable = 9999
        }
        
        #endregion // Enumerations

        /// <summary>
        /// Only the number carries over. DeviceNotConnected (0) lands on NotConnected and
        /// DeviceHasNoHeadstage (0x1000) on HasNoHs, while a value such as DeviceMea21 (2) becomes
        /// an EnScuHeadstageId with no named member.
        /// </summary>
        public static EnScuHeadstageId FromHeadstageID(EnHeadstageId fpga)
        {
            return (EnScuHeadstageId)fpga;
        }
        
        #region Members

        public int Version { get; set; }
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string HwVersion { get; set; }
        public string DevicePath { get; set; }
        public ushort VendorID { get; set; }
        public ushort ProductID { get; set; }
        public ushort BcdDevice { get; set; }
        public string Ident { get; set; }
        public EnBranelorBusType BusType { get; set; }
        public PropertyDeviceConfig PropDeviceConfig { get; set; }

        /// <summary>
        /// Contains USB hardware revision information for all USB devices.
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore)]
        public DeviceUsbInfo DeviceUsbInfo { get; set; }

        /// <summary>
        /// Contains additional ME2100 specific information that is provided by ME2100 devices and adapters.
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore)]
        public Me2100ScuSettings Me2100Settings { get; set; }
        /// <summary>
        /// If set to true, the W2100 system supports multiple variant headstage types that can be operated simultaneously
        /// (beta feature, usually not set)
        /// </summary>
        [YAXLib.YAXErrorIfMissed(YAXLib.YAXExceptionTypes.Ignore)]
        public bool W2100MultiHeadstageMode { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Empty identity: vendor and product 0, text fields set to "N/A", DevicePath empty, and
        /// BusType left at its default of BRANELOR_UNDEFINED_BUS. PropDeviceConfig stays null, so
        /// callers that use the configuration helpers must set it first.
        /// </summary>
        public DeviceID()
        {
            Version = 1;
            VendorID = 0;
            ProductID = 0;
            PropDeviceConfig = null;

            Manufacturer = UnavailableString;
            ProductName = UnavailableString;
            DeviceName = UnavailableString;
            SerialNumber = UnavailableString;
            HwVersion = UnavailableString;
            DevicePath = string.Empty;
            Ident = UnavailableString;
        }

        /// <summary>
        /// Ident, DeviceUsbInfo and Me2100Settings are not set here, so they stay null until
        /// assigned.
        /// </summary>
        public DeviceID(string manufacturer, string productName, string deviceName, 
            string serialNumber, string hardwareVersion, string devicePath, 
            ushort vendorId, ushort productId, ushort bcdDevice,
            EnBranelorBusType busType)
        {
            Version = 1;
            Manufacturer = manufacturer;
            ProductName = productName;
            DeviceName = deviceName;
            SerialNumber = serialNumber;
            HwVersion = hardwareVersion;
            DevicePath = devicePath;
            VendorID = vendorId;
            ProductID = productId;
            BcdDevice = bcdDevice;
            BusType = busType;
            PropDeviceConfig = null; // not known at this point, needs to be set after ID has been created
        }

        // use for tests to provide a device ID without touching an actual USB device
        public static DeviceID CreateWpa8(string serialNumber, int virtualDevice)
        {
            // 0xC580 is 50560, one of the IDs IsWirelessDevice accepts, so this test ID classifies
            // as a wireless device with vendor 7718.
            var id = new DeviceID("BRANELOR", "WPA8", "WPA8Device", serialNumber, 
                "1234", string.Empty, (7718), 0xC580, 0, EnBranelorBusType.BRANELOR_USB_BUS);
            id.PropDeviceConfig = new PropertyDeviceConfig{AdapterType = EnAdapterType.NotApplicable, VirtualDevice = virtualDevice};
            id.DeviceUsbInfo = new DeviceUsbInfo();
            return id;
        }
        
        // use for tests to provide a device ID without touching an actual PCI device.
        public static DeviceID CreateMC_Card(string serialNumber)
        {
            // Vendor 4328 with product 33000 is exactly the pair IsMcCardDevice checks, on the PCI
            // bus type.
            var id = new DeviceID("BRANELOR", "MC_Card", "MC_CardDevice", serialNumber, 
                "1234", string.Empty, 4328, 33000, 0, EnBranelorBusType.BRANELOR_PCI_BUS);
            id.PropDeviceConfig = new PropertyDeviceConfig{AdapterType = EnAdapterType.NotApplicable, VirtualDevice = 0};
            id.DeviceUsbInfo = new DeviceUsbInfo();
            return id;
        }
        
        // create a device ID with all members set to certain values. Mostly used for tests.
        public static DeviceID CreateTestID(string productName, string deviceName, string serialNumber, 
            ushort vendorID, ushort productID, int virtualDevice)
        {
            // With AdapterType None and a product ID outside the fixed list in
            // IsHeadstageConnected, the test ID reports no headstage connected.
            var id = new DeviceID("BRANELOR", productName, deviceName, serialNumber, 
                "hwVersion", "path", vendorID, productID, 0, EnBranelorBusType.BRANELOR_ANY_BUS);
            id.PropDeviceConfig = new PropertyDeviceConfig{AdapterType = EnAdapterType.None, VirtualDevice = virtualDevice};
            id.DeviceUsbInfo = new DeviceUsbInfo();
            return id;
        }


        #endregion

        #region Helper functions

        /// <summary>
        /// Create a (partly incomplete) DeviceID from a string containing all names conforming entries as generated by ToNameConformingString()
        /// </summary>
        /// <param name="nameWithDeviceID"></param>
        /// <returns></returns>
        public static DeviceID FromNameConformingString(string nameWithDeviceID)
        {
            // Builds the sub-objects first so the parsed fields below have somewhere to go. Fields
            // not carried by the name keep the "N/A" defaults of the parameterless constructor.
            DeviceID id = new DeviceID();
            id.PropDeviceConfig = new PropertyDeviceConfig();
            id.DeviceUsbInfo = new DeviceUsbInfo();
            
            // The first eight characters are the vendor and product IDs as four hex digits each,
            // matching the {0:X04}{1:X04} format in ToNameConformingString.
            id.VendorID = System.Convert.ToUInt16(nameWithDeviceID.Substring(0, 4), 16);
            id.ProductID = System.Convert.ToUInt16(nameWithDeviceID.Substring(4, 4), 16);
            try
            {
                // Reads at most seven characters after the IDs, cuts them at the first "__", and
                // turns '_' back into '-' to undo the replacement made when the name was built.
                // For "1E26C541AB12_A__0__..." this gives "AB12-A".
                id.SerialNumber = nameWithDeviceID.Substring(8, 7).Split(new[]{"__"}, StringSplitOptions.None)[0].Replace('_', '-');
            }
            catch (ArgumentOutOfRangeException) // this can happen for old uldaq devices without HID in nameWithDeviceID
            {
                // A name shorter than 15 characters makes Substring(8, 7) throw, so only four
                // serial characters are taken instead.
                id.SerialNumber = nameWithDeviceID.Substring(8, 4).Replace('_', '-');
            }
            
            // Split on "__": [1] is the virtual device, [2] the adapter string, [3] the virtual
            // device count, [4] the multi-instance flag, [5] "S" plus the selected serial, [6] the
            // device name, and [7] "V" plus the version.
            string[] splittedID = nameWithDeviceID.Split(new[]{"__"}, StringSplitOptions.None);
            string vd = splittedID[1];
            id.PropDeviceConfig.VirtualDevice = int.Parse(vd);
            string adapterTypeString = splittedID[2];
            if (adapterTypeString == "NA")
            {
                // Building the name removes '/', so an adapter string of "N/A" is stored as "NA";
                // it is restored here before the lookup.
                adapterTypeString = UnavailableString; // => adapter type not found
            }
            id.PropDeviceConfig.AdapterType = PropertyDeviceConfig.GetAdapterTypeFromString(adapterTypeString);
            string numVdString = splittedID[3];
            // The byte cast keeps only the low eight bits, so a parsed 256 becomes 0.
            id.PropDeviceConfig.NumVirtualDevicesConfiguration = (byte)int.Parse(numVdString);
            string me2100SettingsString = splittedID[6];
            // Field [6] holds the device name, which the Me2100ScuSettings constructor takes, the
            // same way Read passes DeviceName.
            id.Me2100Settings = new Me2100ScuSettings(me2100SettingsString);
            id.Me2100Settings.IsMe2100MultiInstanceMode = splittedID[4] == "1";
            // Skip(1) drops the literal 'S' prefix that ToNameConformingString writes before the
            // selected serial.
            id.Me2100Settings.SelectedMultiInstanceSerialNumber = new string(splittedID[5].Skip(1).ToArray());
            string versionString = splittedID[7];
            return id;
        }

        /// <summary>
        /// Check whether two device ID names are equal besides the 4th field of the name (virtual device)
        /// </summary>
        /// <param name="nameWithDeviceID1"></param>
        /// <param name="nameWithDeviceID2"></param>
        /// <returns></returns>
        public static bool NameConformingStringEqualsWithoutVirtualDevice(string nameWithDeviceID1, string nameWithDeviceID2)
        {
            // Both strings are fully parsed, so either one being malformed throws here instead of
            // returning false.
            DeviceID id1 = DeviceID.FromNameConformingString(nameWithDeviceID1);
            DeviceID id2 = DeviceID.FromNameConformingString(nameWithDeviceID2);
            return id1.EqualsWithoutVirtualDevice(id2);
        }
        
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="d"></param>
        public DeviceID(DeviceID d)
        {
            // Version is not copied but reset to 1, as in the other constructors.
            this.BcdDevice = d.BcdDevice;
            this.BusType = d.BusType;
            this.DeviceName = d.DeviceName;
            this.DevicePath = d.DevicePath;
            this.HwVersion = d.HwVersion;
            this.Ident = d.Ident;
            this.Manufacturer = d.Manufacturer;
            this.ProductID = d.ProductID;
            this.ProductName = d.ProductName;
            // PropDeviceConfig is dereferenced without a null check, so the source must have a
            // configuration. The USB info and ME2100 settings may be null and stay null.
            this.PropDeviceConfig = d.PropDeviceConfig.Copy();
            this.DeviceUsbInfo = d.DeviceUsbInfo?.Copy();
            this.Me2100Settings = d.Me2100Settings?.Copy();
            this.W2100MultiHeadstageMode = d.W2100MultiHeadstageMode;
            // string.Copy gives this instance its own string object for the serial number.
            this.SerialNumber = string.Copy(d.SerialNumber);
            this.VendorID = d.VendorID;
            this.Version = 1;
        }
        
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // Exact type comparison, so an instance of a derived class never equals a plain
            // DeviceID.
            if (GetType() != obj.GetType())
                return false;
            DeviceID other = (DeviceID)obj;
            return Equals(other);
        }

        // generate a hash code from vendor and product ID
        public override int GetHashCode()
        {
            // The vendor ID fills the low 16 bits and the product ID the high 16 bits. For
            // example, vendor 7718 with product 1 gives 7718 + 65536 = 73254. Equals requires both
            // IDs to match, so equal objects always get equal hashes.
            return VendorID + (ProductID << 16);
        }

        /// <summary>
        /// Check whether this ID is equal to another ID, including the 5th number (PropDeviceConfig.VirtualDevice)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(DeviceID other)
        {
            // Vendor, product and serial must all match. The configuration only counts for its
            // VirtualDevice.
            if (other == null)
                return false;
            if (this.VendorID != other.VendorID)
                return false;
            if (this.ProductID != other.ProductID)
                return false;
            if (this.SerialNumber != other.SerialNumber)
                return false;
            // Two IDs that both lack a configuration are equal on identity alone.
            if (this.PropDeviceConfig == null && other.PropDeviceConfig == null)
                return true;
            // If exactly one side lacks a configuration, the lifted comparison sets null against a
            // number and reports a mismatch. Otherwise the VirtualDevice values must match.
            if (this.PropDeviceConfig?.VirtualDevice != other.PropDeviceConfig?.VirtualDevice)
                return false;
            return true;
        }

        /// <summary>
        /// Check whether this ID is equal to another ID, except for the 5th name entry (PropDeviceConfig.VirtualDevice)
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool EqualsWithoutVirtualDevice(DeviceID other)
        {
            // Ignores the whole configuration, not only the virtual device. other must not be
            // null.
            return (this.VendorID == other.VendorID) && (this.ProductID == other.ProductID) && (this.SerialNumber == other.SerialNumber);
        }

        /// <summary>
        /// For IL8-only: Check whether SerialNumber is the same for A and B
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsSameIFB(DeviceID other)
        {
            bool serialMatches;
            // A trailing "-A" or "-B" marks one half of a pair. When both serials carry such a
            // suffix, the last two characters are cut before comparing, so "1234-A" and "1234-B"
            // match. If only this serial has the suffix the result is false; if this serial has
            // none, the serials must be identical.
            if (SerialNumber.EndsWith("-A") || SerialNumber.EndsWith("-B"))
            {
                if (other.SerialNumber.EndsWith("-A") || other.SerialNumber.EndsWith("-B"))
                {
                    serialMatches = SerialNumber.Remove(SerialNumber.Length - 2, 2) ==
                                    other.SerialNumber.Remove(other.SerialNumber.Length - 2, 2);
                }
                else
                {
                    serialMatches = false;
                }
            }
            else
            {
                serialMatches = SerialNumber == other.SerialNumber;
            }

            return this.VendorID == other.VendorID && this.ProductID == other.ProductID && serialMatches;
        }

        /// <summary>
        /// Check whether this ID is the same product (with/without A/B suffix and possibly also different VirtualDevice) as another ID. 
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool IsSameProduct(DeviceID other)
        {
            // Compares only vendor and product, so different serials and configurations still
            // count as the same product.
            return (this.VendorID == other.VendorID) && (this.ProductID == other.ProductID) ;
        }



        public override string ToString()
        {
            // Without a configuration, or with NotApplicable, the output is just "Name (Serial)".
            // Otherwise the adapter string and virtual device are appended in brackets.
            if (PropDeviceConfig == null || PropDeviceConfig.AdapterType == EnAdapterType.NotApplicable)
                return string.Format("{0} ({1})", DeviceName, SerialNumber);

            return string.Format("{0} ({1}) [{2} {3}]", DeviceName, SerialNumber, PropDeviceConfig.GetAdapterTypeString(), PropDeviceConfig.VirtualDevice);
        }

        public string ToNameConformingString(string headstageSerial)
        {
            // Without Me2100Settings, the multi-instance flag stays 0, the selected serial stays
            // empty, and headstageSerial is ignored.
            int multiInstanceMode = 0;
            
            string s = string.Empty;
            string selectedMultiInstanceSerialNumber = string.Empty;
            if (Me2100Settings != null)
            {
                multiInstanceMode = Me2100Settings.IsMe2100MultiInstanceMode ? 1 : 0;
                // A non-null headstageSerial overrides the stored selected serial, so one device
                // can yield a separate key per headstage.
                selectedMultiInstanceSerialNumber = headstageSerial ?? Me2100Settings.SelectedMultiInstanceSerialNumber;
            }
            
            // Layout: VVVVPPPPSerial__VD__Adapter__NumVD__Multi__SSelected__DeviceName__VVersion.
            // For example, vendor 7718, product 50497, serial "AB12-A", virtual device 0, adapter
            // "X", count 2, no settings, name "Dev" and version 1 give
            // "1E26C541AB12_A__0__X__2__0__S__Dev__V1". Every '-' becomes '_' and every '/' is
            // dropped. PropDeviceConfig must be set.
            s = string.Format("{0:X04}{1:X04}{2}__{3}__{4}__{5}__{6}__S{7}__{8}__V{9}", 
                VendorID, ProductID, SerialNumber,    // 0,1,2
                PropDeviceConfig.VirtualDevice,       // 3
                PropDeviceConfig.GetAdapterTypeString(), // 4
                PropDeviceConfig.NumVirtualDevicesConfiguration, // 5
                multiInstanceMode, // 6
                selectedMultiInstanceSerialNumber, // 7
                DeviceName, // 8
                Version)
                .Replace('-', '_').Replace("/", string.Empty);

            LogDebug(s);
            
            return s;
        }

        /// <summary>
        /// Has an empty body, so calls to it have no effect.
        /// </summary>
        private static void LogDebug(string message)
        {
        }

        /// <summary>
        /// Return an image file name (without extension) for a given device ID
        /// </summary>
        /// <returns></returns>
        public string GetImageFileNameWithoutExtension()
        {
            string fileName;
            // The MEA21 and MEA21 lite branches build identical names. For example, adapter
            // MEA2x60 with virtual device 1 and a serial ending in "-B" gives "MEA21_2x60_B_2".
            // Both branches need PropDeviceConfig.
            if (IsMea21Device())
            {
                fileName = "MEA21_";
                switch (PropDeviceConfig.AdapterType)
                {
                    case EnAdapterType.MEA2x60:
                        fileName += "2x60";
                        // Only virtual devices 0 and 1 get the _A/_B suffix; any other value
                        // leaves "2x60" bare.
                        if (PropDeviceConfig.VirtualDevice == 0)
                        {
                            fileName += "_A";
                        }
                        else if (PropDeviceConfig.VirtualDevice == 1)
                        {
                            fileName += "_B";
                        }
                        break;
                    case EnAdapterType.MEA120:
                        fileName += "120";
                        break;
                    case EnAdapterType.MEA60:
                        fileName += "60";
                        break;
                    default:
                        fileName += "Generic";
                        break;
                }
                if (SerialNumber.EndsWith("-A"))
                {
                    fileName += "_1";
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    fileName += "_2";
                }
            }
            else if (IsMea21LiteDevice())
            {
                fileName = "MEA21_";
                switch (PropDeviceConfig.AdapterType)
                {
                    case EnAdapterType.MEA2x60:
                        fileName += "2x60";
                        if (PropDeviceConfig.VirtualDevice == 0)
                        {
                            fileName += "_A";
                        }
                        else if (PropDeviceConfig.VirtualDevice == 1)
                        {
                            fileName += "_B";
                        }
                        break;
                    case EnAdapterType.MEA120:
                        fileName += "120";
                        break;
                    case EnAdapterType.MEA60:
                        fileName += "60";
                        break;
                    default:
                        fileName += "Generic";
                        break;
                }
                if (SerialNumber.EndsWith("-A"))
                {
                    fileName += "_1";
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    fileName += "_2";
                }
            }
            else if (ProductName.StartsWith(" ") || ProductName.EndsWith(" "))
            {
                fileName = ProductName.Trim();
            }
            else
            {
                fileName = ProductName.Trim();
            }
            return fileName;
        }

        public bool IsMeaLayoutDevice()
        {
            // Combines the MC card, the USB-ME family, the MEA21 variants, the MEA1060 and the
            // MEA256.
            return (IsMcCardDevice() || IsUsbMe256Device() || IsUsbMe128Device() || IsUsbMe64Device() || IsUsbMe32Device() ||
                    IsUsbMe16Device() || IsMea21Device() || IsMea21LiteDevice() || IsMea1060Device() || 
                    IsMea21_256Device() || IsMea256Device());
        }

        /// <summary>
        /// Devices that operate on user defined gain on a device level
        /// </summary>
        /// <returns>True for MC Card, ME256, ME128, ME64, ME32, ME16, ME1060</returns>
        public bool IsDeviceWithUserDefinedGain()
        {
            return IsMcCardDevice() || IsUsbMe256Device() || IsUsbMe128Device() || IsUsbMe64Device() || IsUsbMe32Device() ||
                   IsUsbMe16Device() || IsMea1060Device();
        }

        /// <summary>
        /// Covers only the five USB-ME products: 256, 128, 64, 32 and 16.
        /// </summary>
        public bool IsUsbMeDevice()
        {
            return IsUsbMe256Device() || IsUsbMe128Device() || IsUsbMe64Device() || IsUsbMe32Device() || IsUsbMe16Device();
        }

        public bool HasVariantHeadstages()
        {
            // A W2100 counts only when multi-headstage mode is on. A SCU device counts only when
            // it is not in multi-instance mode.
            if (IsW2100Device() && W2100MultiHeadstageMode)
                return true;
            if (IsScuDevice() && !IsScuMultiInstance())
                return true;
            return false;
        }
        
        /// <summary>
        /// Each IsXxxDevice check below matches vendor 7718 together with one fixed product ID,
        /// except the MC card, which uses vendor 4328.
        /// </summary>
        public bool IsMea21Device()
        {
            return (VendorID == 7718 && ProductID == 50497);
        }

        public bool IsMea21_256Device()
        {
            return (VendorID == 7718 && ProductID == 50501);
        }

        public bool IsMea21LiteDevice()
        {
            return (VendorID == 7718 && ProductID == 50499);
        }

        public bool IsWirelessDevice()
        {
            // Four product IDs (50560 to 50563) make up the wireless family; HeadStageHasRedLed
            // singles out 50563.
            return VendorID == 7718 && (ProductID == 50560 || ProductID == 50561 || ProductID == 50562 || ProductID == 50563);
        }

        public bool IsMcCardDevice()
        {
            return (VendorID == 4328 && ProductID == 33000);
        }

        public bool IsMea256Device()
        {
            return (VendorID == 7718 && ProductID == 50496);
        }

        public bool IsUsbMe256Device()
        {
            return (VendorID == 7718 && ProductID == 50436);
        }
        public bool IsUsbMe128Device()
        {
            return (VendorID == 7718 && ProductID == 50437);
        }
        public bool IsUsbMe64Device()
        {
            return (VendorID == 7718 && ProductID == 50438);
        }
        public bool IsUsbMe32Device()
        {
            return (VendorID == 7718 && ProductID == 50439);
        }
        public bool IsUsbMe16Device()
        {
            return (VendorID == 7718 && ProductID == 50440);
        }

        public bool IsMea1060Device()
        {
            return (VendorID == 7718 && ProductID == 50433);
        }

        public bool IsCi4600VDIDevice()
        {
            return (VendorID == 7718 && ProductID == 41216);
        }

        public bool IsMe2100Device()
        {
            return (VendorID == 7718 && ProductID == 50502);
        }
        public bool IsMea2100LpDevice()
        {
            return (VendorID == 7718 && ProductID == 50504);
        }

        public bool IsMe2100OrMea2100LpDevice()
        {
            return IsMe2100Device() || IsMea2100LpDevice();
        }

        /// <summary>
        /// Returns true if this is a single instance of two virtual multiplexer instances in one USB device
        /// </summary>
        /// <returns></returns>
        public bool IsMe2100OrMea2100LpMultiInstance()
        {
            // The explicit multi-instance flag in Me2100Settings wins. If settings exist with the
            // flag off, the result is false whatever the virtual device count says.
            if (IsMe2100OrMea2100LpDevice() && Me2100Settings != null && Me2100Settings.IsMe2100MultiInstanceMode)
            {
                return true;
            }

            // Without settings, a configuration of exactly two virtual devices is taken to mean
            // multi-instance. This path needs PropDeviceConfig.
            if (IsMe2100OrMea2100LpDevice() && Me2100Settings == null)
            {
                return PropDeviceConfig.NumVirtualDevicesConfiguration == 2;
            }
            
            return false;
        }

        public int GetMeaVirtualDeviceOrScuHeadstageConnectorIndex()
        {
            // In SCU multi-instance mode the index comes from the headstage entry keyed by the
            // selected serial, so that serial must be a key of HeadstageSettings. In every other
            // case it is the plain virtual device number.
            if (IsScuMultiInstance() && Me2100Settings != null)
            {
                return Me2100Settings.HeadstageSettings[Me2100Settings.SelectedMultiInstanceSerialNumber]
                    .HeadstageConnectorIndex;
            }
            return PropDeviceConfig.VirtualDevice;
        }

        public int GetVirtualVirtualDevice(string selectedSerialNumber)
        {
            // Stays -1 unless the device is an ME2100 or MEA2100 lp in multi-instance mode.
            int virtualVD = -1;
            if (IsMe2100OrMea2100LpMultiInstance())
            {
                int headstageVirtualDevice = 0;
                if (Me2100Settings != null)
                {
                    // Takes the connector index of the first connected headstage in enumeration
                    // order, but only when the argument equals the stored selected serial;
                    // otherwise the offset stays 0.
                    foreach (var hs in Me2100Settings.HeadstageSettings.WithIndex())
                    {
                        if (hs.Value.Value.Connected &&
                            selectedSerialNumber == Me2100Settings.SelectedMultiInstanceSerialNumber)
                        {
                            headstageVirtualDevice = Me2100Settings.HeadstageSettings[hs.Value.Key].HeadstageConnectorIndex;
                            break;
                        }
                    }

                    // Gives the position relative to the first connected headstage. For example, a
                    // selected connector index 3 with the first connected headstage at 2 yields 1.
                    virtualVD = GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() - headstageVirtualDevice;
                }
                else
                {
                    virtualVD = GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                }
            }

            return virtualVD;
        }


        /// <summary>
        /// Folds the "-A"/"-B" serial suffix and the virtual device into one global index. Any
        /// combination not handled below, such as a serial without a suffix, returns -1.
        /// </summary>
        public int GetVirtualVirtualDevice()
        {
            int virtualVD = -1;
            if (IsMea21Device())
            {
                // For MEA21, MEA21 lite and TBSI: "-A" with virtual device 0 or 1 gives 0 or 1,
                // and "-B" gives 2 or 3. Other virtual device values stay -1.
                if (SerialNumber.EndsWith("-A"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 0;
                            break;
                        case 1:
                            virtualVD = 1;
                            break;
                    }
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 2;
                            break;
                        case 1:
                            virtualVD = 3;
                            break;
                    }
                }

            }
            else if (IsMea21LiteDevice())
            {
                if (SerialNumber.EndsWith("-A"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 0;
                            break;
                        case 1:
                            virtualVD = 1;
                            break;
                    }
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 2;
                            break;
                        case 1:
                            virtualVD = 3;
                            break;
                    }
                }

            }
            else if (IsTbsiDevice())
            {
                if (SerialNumber.EndsWith("-A"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 0;
                            break;
                        case 1:
                            virtualVD = 1;
                            break;
                    }
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    switch (PropDeviceConfig.VirtualDevice)
                    {
                        case 0:
                            virtualVD = 2;
                            break;
                        case 1:
                            virtualVD = 3;
                            break;
                    }
                }
            }
            else if (IsW2100Device() || IsMea21_256Device())
            {
                if (SerialNumber.EndsWith("-A"))
                {
                    virtualVD = 0;
                }
                else if (SerialNumber.EndsWith("-B"))
                {
                    virtualVD = 1;
                }
            }
            else if (IsMe2100OrMea2100LpDevice())
            {
                if (IsMe2100OrMea2100LpMultiInstance())
                {
                    int headstageConnectorIndex = GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();

                    // An index outside 0 to MaxNumberOfMe2100Headstages-1 returns -1 before any
                    // suffix is read.
                    if (headstageConnectorIndex < 0 || headstageConnectorIndex >= Me2100ScuSettings.MaxNumberOfMe2100Headstages)
                    {
                        return virtualVD;
                    }
                        
                    if (SerialNumber.EndsWith("-A"))
                    {
                        virtualVD = GetMeaVirtualDeviceOrScuHeadstageConnectorIndex();
                    }
                    else if (SerialNumber.EndsWith("-B"))
                    {
                        // The "-B" half is shifted past every "-A" index. For example, connector
                        // index 1 becomes 1 + MaxNumberOfMe2100Headstages.
                        virtualVD = GetMeaVirtualDeviceOrScuHeadstageConnectorIndex() + Me2100ScuSettings.MaxNumberOfMe2100Headstages;
                    }
                }
                else
                {
                    if (SerialNumber.EndsWith("-A"))
                    {
                        virtualVD = 0;
                    }
                    else if (SerialNumber.EndsWith("-B"))
                    {
                        virtualVD = 1;
                    }
                }
            }

            return virtualVD;
        }

        public bool IsFirstHeadstageOrVirtualDevice()
        {
            // Reads PropDeviceConfig.VirtualDevice directly, so it needs a configuration. It does
            // not look at the multi-instance connector index.
            return GetHeadstageIndexOrVirtualDevice() == 0;
        }

        public int GetHeadstageIndexOrVirtualDevice()
        {
            return PropDeviceConfig.VirtualDevice;            
        }

        public int GetDeviceConfigVirtualDevice()
        {
            return PropDeviceConfig.VirtualDevice;            
        }

        /// <summary>
        /// Like GetMeaVirtualDeviceOrScuHeadstageConnectorIndex, but returns -1 instead of falling
        /// back to the virtual device.
        /// </summary>
        public int GetScuMultiInstanceHeadstageConnectorIndex()
        {
            if (IsScuMultiInstance() && Me2100Settings != null)
            {
                return Me2100Settings.HeadstageSettings[Me2100Settings.SelectedMultiInstanceSerialNumber]
                    .HeadstageConnectorIndex;
            }
            return -1;
        }

        public bool IsScuDevice()
        {
            // The SCU group is ME2100, MEA2100 lp and Betascreen, one product more than the
            // ME2100/MEA2100 lp pair.
            return IsMe2100Device() || IsMea2100LpDevice() || IsBetaScreenDevice();
        }

        public bool IsScuMultiInstance()
        {
            // Same decision as IsMe2100OrMea2100LpMultiInstance, applied to the wider SCU group.
            if (IsScuDevice() && Me2100Settings != null && Me2100Settings.IsMe2100MultiInstanceMode)
            {
                return true;
            }
            if (IsScuDevice() && Me2100Settings == null)
            {
                return PropDeviceConfig.NumVirtualDevicesConfiguration == 2;
            }
            return false;
        }

        public bool IsBetaScreenDevice()
        {
            return (VendorID == 7718 && ProductID == 50503);
        }

        public bool IsCampdenDevice()
        {
            // The CI4600 VDI product always qualifies. Wireless and W2100 devices qualify only
            // when the serial starts with an upper-case "C".
            if (IsCi4600VDIDevice())
            {
                return true;
            }
            else if (IsWirelessDevice())
            {
                return SerialNumber.StartsWith("C");
            }
            else if (IsW2100Device())
            {
                return SerialNumber.StartsWith("C");
            }
            return false;
        }

        public bool IsW2100Device()
        {
            return (VendorID == 7718 && ProductID == 50568);
        }

        public bool IsW2100ReceiverAnalogOut()
        {
            // Checks the headstage ID stored in the configuration rather than the USB IDs, so it
            // needs PropDeviceConfig.
            return PropDeviceConfig.HeadstageId == EnHeadstageId.DeviceW2100WirelessReceiverAnalog;
        }

        public bool IsRealtimeFeedbackAvailable()
        {
            // Only the first device of a group gets the feature, via GetVirtualVirtualDevice() ==
            // 0. For example, an MEA21 "-A" at virtual device 0 qualifies, while "-B" at virtual
            // device 0 maps to 2 and does not. A W2100 must also be out of multi-headstage mode
            // and report IsUsb3Ifb.
            if (IsMea21Device() || IsMea21_256Device() || IsMe2100OrMea2100LpDevice() ||
                (IsW2100Device() && !W2100MultiHeadstageMode && IsUsb3Ifb()))
            {
                return GetVirtualVirtualDevice() == 0;
            }
            return false;
        }

        public bool IsTbsiDevice()
        {
            return (VendorID == 7718 && ProductID == 50505);
        }

        /// <summary>
        /// Returns true if this device is a (MEA21, MEA60, ...) IL8 in conjunction with Usb3, i.e. feature dual-ch streaming is enabled
        /// </summary>
        /// <returns></returns>
        public bool IsUsb3Ifb()
        {
            // Decided by the single BcdDevice value 768 and nothing else.
            return BcdDevice == 768;
        }

        public bool IsHeadstageConnected()
        {
            // These products always report a headstage. All others decide by the adapter type, so
            // NotApplicable and Unknown count as connected and only None does not.
            if (IsMea21_256Device())
            {
                return true;
            }
            else if (IsMe2100Device())
            {
                return true;
            }
            else if (IsMea2100LpDevice())
            {
                return true;
            }
            else if (IsBetaScreenDevice())
            {
                return true;
            }
            else if (IsTbsiDevice())
            {
                return true;
            }
            return PropDeviceConfig.AdapterType != EnAdapterType.None;
        }

        public bool HeadStageHasRedLed()
        {
            return VendorID == 7718 && ProductID == 50563;
        }

        #region DeviceID summary info
        public string GetHeadstageName()
        {
            var headstageName = string.Empty;
            if (IsMea21Device() || IsMea21LiteDevice())
            {
                // Checks only the last letter, without the hyphen, so any serial ending in 'A'
                // gives "1" and any ending in 'B' gives "2".
                if (SerialNumber.EndsWith("A") || SerialNumber.EndsWith("B"))
                {
                    headstageName = "1";
                    if (SerialNumber.EndsWith("B"))
                    {
                        headstageName = "2";
                    }
                }
            }
            else if (IsMea21_256Device() || IsScuDevice())
            {
                if (SerialNumber.EndsWith("A") || SerialNumber.EndsWith("B"))
                {
                    headstageName = "1";
                    if (SerialNumber.EndsWith("B"))
                    {
                        headstageName = "2";
                    }
                    
                }
            }
            else if (IsW2100Device())
            {
                // A W2100 keeps the letter itself instead of a number.
                if (SerialNumber.EndsWith("A"))
                {
                    headstageName = "A";
                }
                else if (SerialNumber.EndsWith("B"))
                {
                    headstageName = "B";
                }
            }
            else
            {
                headstageName = string.Empty;
            }
            return headstageName;
        }

        public string GetNameOfMeaIndex()
        {
            string meaName = string.Empty;
            // Maps virtual devices 0 to 3 to "A" to "D" for these four products; any other value
            // or product gives an empty string.
            if (IsMea21Device() || IsMea21LiteDevice() || IsUsbMe256Device() || IsUsbMe128Device())
            {
                if (PropDeviceConfig.VirtualDevice == 0)
                {
                    meaName = "A";
                }
                else if (PropDeviceConfig.VirtualDevice == 1)
                {
                    meaName = "B";
                }
                else if (PropDeviceConfig.VirtualDevice == 2)
                {
                    meaName = "C";
                }
                else if (PropDeviceConfig.VirtualDevice == 3)
                {
                    meaName = "D";
                }
                else
                {
                    meaName = string.Empty;
                }
            }
            else
            {
                meaName = string.Empty;
            }
            return meaName;
        }

        public string GetW2100HNameOfMeaIndex(string headstageName)
        {
            // Turns a W2100 headstage letter from GetHeadstageName into its digit; anything else
            // gives an empty string.
            switch (headstageName)
            {
                    case "A":
                        return "1";
                    case "B":
                        return "2";
                    default:
                        return string.Empty;
            }
        }

        public string GetScuMultiInstanceHeadstageSerialNumberForVirtualDevice()
        {
            string headstageSerialNumber = null;
            // Needs Me2100Settings. Returns the key of the first headstage whose consecutive index
            // equals the virtual device, or null if none matches.
            foreach (var hs in Me2100Settings.HeadstageSettings)
            {
                if (hs.Value.ConsecutiveHeadstageIndex == PropDeviceConfig.VirtualDevice)
                {
                    headstageSerialNumber = hs.Key;
                    break;
                }
            }

            // First() throws on an empty sequence, so at least one headstage entry must carry the
            // selected serial.
            var hsSettings = GetMe2100HeadstageSettingsForSelectedHeadstage().HeadstageSettings.First();
            string lel = hsSettings.Value.SerialNumber;
            return headstageSerialNumber;
        }


        public Me2100ScuSettings GetMe2100HeadstageSettingsForSelectedHeadstage()
        {
            // Filters a copy, matching on each entry's SerialNumber value rather than its key.
            Me2100ScuSettings me2100Settings = Me2100Settings.Copy();
            List<string> removeHeadstageKeys = new List<string>();
            foreach (var hs in me2100Settings.HeadstageSettings)
            {
                if (hs.Value.SerialNumber != me2100Settings.SelectedMultiInstanceSerialNumber)
                {
                    removeHeadstageKeys.Add(hs.Key);
                }
            }
            // Keys are collected first and removed afterwards, because removing entries from a
            // Dictionary while enumerating it throws.
            foreach (var key in removeHeadstageKeys)
            {
                me2100Settings.HeadstageSettings.Remove(key);
            }

            return me2100Settings;
        }

        public Me2100HeadstageSetting GetMe2100HeadstageSettingForVirtualDevice()
        {
            Me2100HeadstageSetting me2100HeadstageSetting = null;
            // There is no break, so if several headstages share the consecutive index, the last
            // one enumerated wins. The result is null when none matches.
            foreach (var hs in Me2100Settings.HeadstageSettings)
            {
                if (hs.Value.ConsecutiveHeadstageIndex == PropDeviceConfig.VirtualDevice)
                {
                    me2100HeadstageSetting = hs.Value;
                }
            }

            return me2100HeadstageSetting;
        }
        

        public Me2100ScuSettings GetMe2100ScuSettingsForMode()
        {
            Me2100ScuSettings me2100Settings;
            // In multi-instance mode a new settings object holds only the headstage for this
            // virtual device, keyed by its serial. This throws if no headstage matches, because hs
            // is then null.
            if (Me2100Settings.IsMe2100MultiInstanceMode)
            {
                me2100Settings = new Me2100ScuSettings(DeviceName){HeadstageSettings = new Dictionary<string, Me2100HeadstageSetting>(), IsMe2100MultiInstanceMode = true};
                var hs = GetMe2100HeadstageSettingForVirtualDevice();
                me2100Settings.HeadstageSettings.Add(hs.SerialNumber, hs);
            }
            else
            {
                // Outside multi-instance mode this returns the same Me2100Settings instance, so
                // changes to the result change this ID.
                me2100Settings = Me2100Settings;
            }
            return me2100Settings;
        }

        #endregion
        
        #region Feature availability
        
        public bool IsDigOutAvailable()
        {
            // Decided by product ID alone; the vendor ID is not checked. Only the first group
            // returns true, and every unlisted ID returns false through the default.
            switch (ProductID)
            {
                case 50497: // MEA21
                case 50499: // MEA21 lite
                case 50501: // MEA21 256
                case 50502: // ME2100
                case 50504: // MEA2100 lp
                case 50505: // TBSI
                case 50568: // W2100
                    return true;
                case 33000: // MC_Card
                case 41216: // CI4600 VDI
                case 50433: // MEA1060
                case 50436: // USB-ME256
                case 50437: // USB-ME128
                case 50438: // USB-ME64
                case 50439: // USB-ME32
                case 50440: // USB-ME16
                case 50496: // MEA256
                case 50503: // Betascreen
                case 50560: // wireless
                case 50561: // wireless
                case 50562: // wireless
                case 50563: // wireless
                    return false;
                default:
                    return false;
            }
        }
        
        #endregion

        #endregion // Helper Functions

        #region Serialization
        public string GetXmlString()
        {
            var stringBuilder = new StringBuilder();
            // The output is indented with no XML declaration. Disposing the writer flushes into
            // the StringBuilder before it is read.
            using (XmlWriter writer = XmlWriter.Create(stringBuilder, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                Write(writer);
            }

            return stringBuilder.ToString();
        }

        public void Write(XmlWriter writer)
        {
            // Writes the scalar fields in a fixed order, then the configuration and the ME2100
            // settings only when they exist. DevicePath, DeviceUsbInfo and W2100MultiHeadstageMode
            // are not written.
            writer.WriteStartElement("DeviceID");

            writer.WriteElementString("Version", Version.ToString());
            writer.WriteElementString("Manufacturer", Manufacturer);
            writer.WriteElementString("ProductName", ProductName);
            writer.WriteElementString("DeviceName", DeviceName);
            writer.WriteElementString("SerialNumber", SerialNumber);
            writer.WriteElementString("HwVersion", HwVersion);
            writer.WriteElementString("VendorID", VendorID.ToString());
            writer.WriteElementString("ProductID", ProductID.ToString());
            writer.WriteElementString("BcdDevice", BcdDevice.ToString());
            writer.WriteElementString("Ident", Ident);
            writer.WriteElementString("BusType", BusType.ToString());

            if(PropDeviceConfig != null)
                PropDeviceConfig.ToXml(writer);
            if(Me2100Settings != null)
                Me2100Settings.Write(writer);

            writer.WriteEndElement();
        }

        public void FromXmlString(string xmlString)
        {
            // Encodes the text as UTF-8 bytes so XmlReader can read it from a stream.
            using (var reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(xmlString))))
            {
                Read(reader);
            }
        }

        public void Read(XmlReader reader)
        {
            // Moves to the root element, then reads children until the DeviceID end element. Only
            // the elements that are present are assigned, so anything missing keeps its current
            // value.
            reader.MoveToContent();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "DeviceID") break;

                if (reader.NodeType != XmlNodeType.Element) continue;

                // Empty elements are skipped, so a self-closing <SerialNumber/> leaves the
                // previous value in place.
                if (!reader.IsEmptyElement && reader.IsStartElement())
                {
                    // ReadString leaves the reader on the element's end tag, so the later name
                    // checks in this block cannot match and the loop then moves on.
                    if (reader.Name == "Version") Version = Int32.Parse(reader.ReadString());
                    if (reader.Name == "Manufacturer") Manufacturer = reader.ReadString();
                    if (reader.Name == "ProductName") ProductName = reader.ReadString();
                    if (reader.Name == "DeviceName") DeviceName = reader.ReadString();
                    if (reader.Name == "SerialNumber") SerialNumber = reader.ReadString();
                    if (reader.Name == "HwVersion") HwVersion = reader.ReadString();
                    if (reader.Name == "VendorID") VendorID = UInt16.Parse(reader.ReadString());
                    if (reader.Name == "ProductID") ProductID = UInt16.Parse(reader.ReadString());
                    if (reader.Name == "BcdDevice") BcdDevice = UInt16.Parse(reader.ReadString());
                    if (reader.Name == "Ident") Ident = reader.ReadString();
                    // BusType is parsed by member name, matching the ToString output in Write.
                    if (reader.Name == "BusType") BusType = (EnBranelorBusType)Enum.Parse(typeof(EnBranelorBusType), reader.ReadString());
                    if (reader.Name == "DeviceConfiguration")
                    {
                        PropDeviceConfig = new PropertyDeviceConfig();
                        PropDeviceConfig.FromXml2(reader);
                    }
                    if (reader.Name == "Me2100Settings")
                    {
                        // The settings are built with DeviceName, so a DeviceName element that
                        // comes first in the file is already in place here.
                        Me2100Settings = new Me2100ScuSettings(DeviceName);
                        Me2100Settings.Read(reader);
                    }
                }
            }

            // ME2100 channel counts are rewritten after parsing, and PropDeviceConfig must then
            // exist. A first-headstage count other than 0 or 64 becomes 256, so 128 turns into
            // 256. When the first count is 0, the second is treated the same way, so 32 turns into
            // 256 while 0 and 64 stay.
            if (IsMe2100Device())
            {
                if (PropDeviceConfig.ChannelCountHS1 == 0)
                {
                    if (PropDeviceConfig.ChannelCountHS2 != 0 && PropDeviceConfig.ChannelCountHS2 != 64)
                    {
                        PropDeviceConfig.ChannelCountHS2 = 256;
                    }
                }
                else if (PropDeviceConfig.ChannelCountHS1 != 64)
                {
                    PropDeviceConfig.ChannelCountHS1 = 256;
                }
            }
        }
        #endregion
    }
}
