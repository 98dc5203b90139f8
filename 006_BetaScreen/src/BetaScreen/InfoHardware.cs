/*
 * Holds identification data for a device (name, serial, hardware and firmware versions, USB root
 * hub and vendor) plus a headstage record, and moves it to and from an InfoHardware XML element.
 * Values arrive from a DeviceID through SetDeviceInfo, from another instance through DeepCopy, or
 * from XML through Read, and Reset empties them. Write and Read mirror each other, but only the
 * headstage serial is stored in XML.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

using Branelor.DeviceTools;


namespace BetaScreen
{
	public class InfoHardware
	{
		private const int ActionableVersion = 1;
		private const string XmlTag = "InfoHardware";

		private string deviceName;
		private string deviceSerial;
		/// <summary>
		/// When passed to the constructor this is the caller's object, so changes made through
		/// either reference are seen by both.
		/// </summary>
		private readonly InfoHeadstage headstageInfo;
		private string hardwareVersion;
		/// <summary>
		/// Readonly, so the same dictionary lives as long as the instance; Reset, DeepCopy, Read
		/// and SetDeviceInfo clear and refill it in place.
		/// </summary>
		private readonly Dictionary<string, string> firmwareVersions;
		private string usbRootHub;
		private string usbVendor;


		#region Properties

		public string DeviceName
		{
			get { return deviceName; }
			set { deviceName = value; }
		}

		public string DeviceSerial
		{
			get { return deviceSerial; }
			set { deviceSerial = value; }
		}

		public InfoHeadstage HeadstageInfo
		{
			get { return headstageInfo; }
		}

		public string HardwareVersion
		{
			get { return hardwareVersion; }
			set { hardwareVersion = value; }
		}

		public Dictionary<string, string> FirmwareVersions
		{
			get { return firmwareVersions; }
		}

		public string UsbRootHub
		{
			get { return usbRootHub; }
			set { usbRootHub = value; }
		}

		public string UsbVendor
		{
			get { return usbVendor; }
			set { usbVendor = value; }
		}

		#endregion Properties

		public InfoHardware(InfoHeadstage headStageInfo = null)
		{
			firmwareVersions = new Dictionary<string, string>();

			// With no argument a fresh headstage record is created; a supplied one is kept and,
			// since the constructor ends with Reset, is reset too.
			if (headStageInfo == null)
			{
				this.headstageInfo = new InfoHeadstage();
			}
			else
			{
				this.headstageInfo = headStageInfo;
			}

			Reset();
		}

		public void Reset()
		{
			deviceName			= string.Empty;
			deviceSerial		= string.Empty;
			HeadstageInfo.Reset();
			hardwareVersion		= string.Empty;
			FirmwareVersions.Clear();
			usbRootHub			= string.Empty;
			usbVendor			= string.Empty;
		}

		/// <summary>
		/// Entries are copied into this instance's own dictionary, so later changes to the other
		/// dictionary do not show here.
		/// </summary>
		public void DeepCopy(InfoHardware other)
		{
			deviceName		= other.DeviceName;
			deviceSerial	= other.DeviceSerial;
			HeadstageInfo.DeepCopy(other.HeadstageInfo);
			hardwareVersion	= other.HardwareVersion;

			FirmwareVersions.Clear();
			foreach (KeyValuePair<string, string> kvp in other.FirmwareVersions)
			{
				FirmwareVersions.Add(kvp.Key, kvp.Value);
			}
			usbRootHub		= other.UsbRootHub;
			usbVendor		= other.UsbVendor;
		}

		/// <summary>
		/// Each firmware key becomes an element name inside the firmware-versions element, so keys
		/// must be valid XML names; the count attribute records how many entries follow.
		/// </summary>
		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(XmlTag);
			writer.WriteAttributeString(WellKnown.Xml.A_VER, ActionableVersion.ToString());
			writer.WriteElementString(WellKnown.Xml.E_DEVICE_NAME,	DeviceName);
			writer.WriteElementString(WellKnown.Xml.E_DEVICE_SERIAL,	DeviceSerial);
			writer.WriteElementString(WellKnown.Xml.E_HEADSTAGE_SERIAL,	HeadstageInfo.Serial);
			writer.WriteElementString(WellKnown.Xml.E_HW_VERSION,		HardwareVersion);
			writer.WriteStartElement(WellKnown.Xml.E_FW_VERSIONS);
			writer.WriteAttributeString(WellKnown.Xml.A_VERSION_COUNT, FirmwareVersions.Count.ToString());
			foreach (KeyValuePair<string, string> kvp in FirmwareVersions)
			{
				writer.WriteElementString(kvp.Key, kvp.Value);
			}
			writer.WriteEndElement();
			writer.WriteElementString(WellKnown.Xml.E_USB_ROOT_HUB,	UsbRootHub);
			writer.WriteElementString(WellKnown.Xml.E_USB_VENDOR,		UsbVendor);
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			// The reader must sit just before this element: Read advances one node, IsStartElement
			// then skips whitespace and comments to the next content node, and that node's name
			// decides between parsing and throwing.
			reader.Read();
			reader.IsStartElement();
			if (XmlTag == reader.Name)
			{
				// A missing or non-numeric version attribute makes int.Parse throw here.
				int.Parse(reader.GetAttribute(WellKnown.Xml.A_VER));

				FirmwareVersions.Clear();
				while (reader.Read())
				{
					if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == XmlTag))
					{
						break;
					}
					// Elements without content are skipped, so such a field keeps the value it
					// held before Read.
					if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
					{
						if (WellKnown.Xml.E_DEVICE_NAME == reader.Name)			{ DeviceName		= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_DEVICE_SERIAL == reader.Name)	{ DeviceSerial		= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_HEADSTAGE_SERIAL == reader.Name){ HeadstageInfo.Serial		= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_HW_VERSION == reader.Name)		{ HardwareVersion	= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_FW_VERSIONS == reader.Name)
						{
							int count = int.Parse(reader.GetAttribute(WellKnown.Xml.A_VERSION_COUNT));
							while (reader.Read())
							{
								if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == WellKnown.Xml.E_FW_VERSIONS))
								{
									break;
								}
								if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
								{
									// Each child element with content becomes an entry keyed by
									// its name; a repeated name makes Dictionary.Add throw.
									FirmwareVersions.Add(reader.Name, reader.ReadElementContentAsString());
								}
							}
						}
						else if (WellKnown.Xml.E_USB_ROOT_HUB == reader.Name)	{ UsbRootHub		= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_USB_VENDOR == reader.Name)	{ UsbVendor			= reader.ReadElementContentAsString(); }
					}
				}
			}
			else
			{
				throw new System.FieldAccessException(WellKnown.Exceptions.EX_BAD_IMPLEMENTATION);
			}
		}

		public void SetDeviceInfo(DeviceID deviceID, Dictionary<string, string> firmwareVersions)
		{
			// A null deviceID leaves name, serial, hardware version and USB fields untouched,
			// while the firmware list is still replaced.
			if (null != deviceID)
			{
				DeviceName			= deviceID.DeviceName;
				DeviceSerial		= deviceID.SerialNumber;
				HardwareVersion		= deviceID.HwVersion;
				if (null == deviceID.DeviceUsbInfo)
				{
					UsbRootHub		= string.Empty;
					UsbVendor		= string.Empty;
				}
				else
				{
					UsbRootHub		= deviceID.DeviceUsbInfo.RootHubName;
					UsbVendor		= deviceID.DeviceUsbInfo?.RootHubVendorName;
				}
			}

			FirmwareVersions.Clear();

			foreach (KeyValuePair<string, string> kvp in firmwareVersions)
			{
				FirmwareVersions.Add(kvp.Key, kvp.Value);
			}
		}
	}
}
