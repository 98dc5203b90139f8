/*
 * Describes the header of a recorder settings XML document and converts it to and from XML through
 * YaxSerialization. The constructor presets the version values and the header id, so a new header
 * is serialized with them unless they are changed.
 */
using CaldaNor;
using NorneMex.Utilities;
using System;
using YAXLib;

namespace Branelor.DataInterface
{
	[YAXSerializeAs("RecorderSettingsHeader")]
	public class RecorderSettingsXmlHeader
	{
		[YAXAttributeForClass]
		public int Version { get; private set; }

		public string HeaderID { get; set; }

		public string ProgramName { get; set; }

		public string ProgramVersion { get; set; }

		public int FileVersion { get; set; }

		public Guid Guid { get; set; }

		[YAXFormat("O")]
		public DateTime FileDate { get; set; }

		public string CultureName { get; set; }

		public string Description { get; set; }

		public RecorderSettingsXmlHeader()
		{
			Version = 1;
			HeaderID = "RecorderSettingsHeader";
			FileVersion = 1;
		}

		public string GetXmlString()
		{
			return YaxSerialization.ToXmlString(this);
		}

		/// <summary>
		/// Passes the YAXLib policy that throws on warnings as well as errors, so even a warning
		/// while parsing ends in an exception.
		/// </summary>
		public static ResultTuple FromXmlString(string xmlString, out RecorderSettingsXmlHeader recorderSettingsXmlHeader)
		{
			return YaxSerialization.FromXmlString(xmlString, out recorderSettingsXmlHeader, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
		}
	}
}
