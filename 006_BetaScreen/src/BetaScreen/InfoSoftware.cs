/*
 * Records the software, plug-in and operating-system version strings, filling them from the
 * running process or, for an offline instrument, with fixed "n/a" texts, and writes or reads them
 * as an InfoSoftware XML element. The offline flag is set once in the constructor and decides what
 * Reset produces.
 */
using System.Reflection;
using System.Xml;

using Microsoft.Win32;

namespace BetaScreen
{
	public class InfoSoftware
	{
		private const int ActionableVersion = 1;
		private const string XmlTag = "InfoSoftware";

		private const string SRV_NA = "Software Version: n/a";
		private const string PIV_NA = "Plug-in Version: n/a";
		private const string OSV_NA = "OS Version: n/a";

		private bool isOfflineInstrument;
		private string softwareVersion;
		private string plugInVersion;
		private string osVersion;


		#region Properties

		public string SoftwareVersion
		{
			get { return softwareVersion; }
			private set { softwareVersion = value; }
		}

		public string PlugInVersion
		{
			get { return plugInVersion; }
			private set { plugInVersion = value; }
		}

		public string OSVersion
		{
			get { return osVersion; }
			private set { osVersion = value; }
		}

		#endregion Properties


		public InfoSoftware(bool isOfflineInstrument)
		{
			this.isOfflineInstrument = isOfflineInstrument;
			Reset();
		}

		public void Reset()
		{
			// Offline instruments get the placeholder texts and skip all assembly and registry
			// lookups.
			if (isOfflineInstrument)
			{
				PlugInVersion = PIV_NA;
				SoftwareVersion = SRV_NA;
				OSVersion = OSV_NA;
				return;
			}

			PlugInVersion = Assembly.GetExecutingAssembly().GetName().Name + "-v" + Assembly.GetExecutingAssembly().GetName().Version;
			SoftwareVersion = Assembly.GetEntryAssembly().GetName().Name + "-v" + Assembly.GetEntryAssembly().GetName().Version;
			// On Windows the registry value under WINDOWS_NT comes first, empty if the value is
			// missing; elsewhere the result starts with " (", then the runtime's OS version string
			// and ")".
			OSVersion = (System.OperatingSystem.IsWindows() ? Registry.GetValue(WellKnown.Window.WINDOWS_NT, @"CurrentVersion", "") : "") + @" (" + System.Environment.OSVersion.VersionString + @")";
		}

		/// <summary>
		/// The offline flag is not copied, so a later Reset on this instance still follows its own
		/// flag.
		/// </summary>
		public void DeepCopy(InfoSoftware other)
		{
			SoftwareVersion = other.SoftwareVersion;
			PlugInVersion = other.PlugInVersion;
			OSVersion = other.OSVersion;
		}

		public void Write(XmlWriter writer)
		{
			writer.WriteStartElement(XmlTag);
			writer.WriteAttributeString(WellKnown.Xml.A_VER, ActionableVersion.ToString());
			writer.WriteElementString(WellKnown.Xml.E_APP_VERSION, SoftwareVersion);
			writer.WriteElementString(WellKnown.Xml.E_PLUGIN_VERSION, PlugInVersion);
			writer.WriteElementString(WellKnown.Xml.E_OS_VERSION, OSVersion);
			writer.WriteEndElement();
		}

		public void Read(XmlReader reader)
		{
			reader.Read();
			reader.IsStartElement();
			// Values read replace those Reset computed; elements without content are skipped and
			// keep them.
			if (XmlTag == reader.Name)
			{
				int.Parse(reader.GetAttribute(WellKnown.Xml.A_VER));

				while (reader.Read())
				{
					if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == XmlTag))
					{
						break;
					}
					if ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement))
					{
						if (WellKnown.Xml.E_APP_VERSION == reader.Name)			{ SoftwareVersion	= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_PLUGIN_VERSION == reader.Name)	{ PlugInVersion		= reader.ReadElementContentAsString(); }
						else if (WellKnown.Xml.E_OS_VERSION == reader.Name)		{ OSVersion			= reader.ReadElementContentAsString(); }
					}
				}
			}
			else
			{
				throw new System.FieldAccessException(WellKnown.Exceptions.EX_BAD_IMPLEMENTATION);
			}
		}
	}
}
