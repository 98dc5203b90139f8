/*
 * Holds a recorder's persisted options and builds the names of the data files it writes.
 * Properties without YAXDontSerialize go through YAXLib XML via GetXmlString and FromXmlString;
 * the others are runtime state set by the caller. LoadFromXmlString unwraps an outer element and
 * copies the persisted fields into an existing instance. ActualFileName is filled by
 * CreateActualFileName or CreateActualFileNameWithPath, so one of them must run before it is read.
 */
using NorneMex.Core.Instruments.TriggerHandling;
using GalteLio.Persistance;
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using YAXLib;
using NorneMex.Core.Instruments.Accessories;
using CaldaNor;
using NorneMex.Utilities;


// ReSharper disable once CheckNamespace


namespace CommonInstruments.CommonRecorder
{
	public class RecorderSettings : InstrumentSettings
	{
		public static string SettingsFileExtension;
		public static string HtmlFileExtension;
		public static string XmlFileExtension;

		/// <summary>
		/// Sets the extension strings, without leading dots, before the type is first used; the
		/// fields stay writable afterwards.
		/// </summary>
		static RecorderSettings()
		{
			SettingsFileExtension = "msrs";
			HtmlFileExtension = "html";
			XmlFileExtension = "xml";
		}

		[YAXDontSerialize]
		public string PathToDataFiles { get; set; }


		/// <summary>
		/// Files written without this element load with the default base name instead of failing.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = "BranelorRecording")]
		public string BaseFileName { get; set; }

		[YAXDontSerialize]
		public string ActualFileName { get; set; }


		[YAXDontSerialize]
		public string UserConfigFilePath { get; set; }


		public EnFilenamePrefixSuffix Prefix { get; set; }

		public EnFilenamePrefixSuffix Suffix { get; set; }

		public string FileDescription { get; set; }

		public bool AllInOneFile { get; set; }

		public TriggerSetup TriggerSetup { get; set; }

		/// <summary>
		/// Same rule: files lacking this element read as false.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool SubtractFirstTimeStamp { get; set; }

		/// <summary>
		/// When true, CreateFileNameString returns the current ActualFileName unchanged, so a name
		/// set by the caller survives the create calls.
		/// </summary>
		[YAXDontSerialize]
		public bool SkipFileNameCreation { get; set; }

		public RecorderSettings()
		{
			Version = 1;
			BaseFileName = "BranelorRecording";
			Prefix = EnFilenamePrefixSuffix.DateTime;
			// The default folder is the user's Personal folder; it is not serialized, so loading
			// settings never changes it.
			PathToDataFiles = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			AllInOneFile = false;
		}

		public static ResultTuple FromXmlString(string xmlString, out RecorderSettings settings)
		{
			return YaxSerialization.FromXmlString(xmlString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
		}

		public override string GetXmlString()
		{
			return YaxSerialization.ToXmlString(this);
		}

		/// <summary>
		/// Expects xmlString to wrap the settings in an outer element, and deserializes only that
		/// element's first child node. On success the persisted fields are copied onto this
		/// instance, leaving runtime fields such as PathToDataFiles and ActualFileName as they
		/// were. On failure nothing is copied, and the result carries the reason.
		/// </summary>
		public ResultTuple LoadFromXmlString(string xmlString)
		{
			string str = XElement.Parse(xmlString).FirstNode.ToString();

			ResultTuple res;
			try
			{
				RecorderSettings recSettings;

				res = FromXmlString(str, out recSettings);

				if (res.IsOK())
				{
					BaseFileName = recSettings.BaseFileName;
					Prefix = recSettings.Prefix;
					Suffix = recSettings.Suffix;
					FileDescription = recSettings.FileDescription;
					AllInOneFile = recSettings.AllInOneFile;
					IsInstrumentWindowOpen = recSettings.IsInstrumentWindowOpen;
					UserDefinedName = recSettings.UserDefinedName;
					TriggerSetup = recSettings.TriggerSetup;
					SubtractFirstTimeStamp = recSettings.SubtractFirstTimeStamp;

				}
			}
			catch (XmlException err)
			{
				res = ResultTuple.CreateFailTuple(err.Message);
			}
			catch (TargetInvocationException err)
			{
				// Reflection errors keep the real cause in InnerException, so its message is
				// appended when present.
				string msg = "Error loading experiment setup: " + err.Message;
				if (err.InnerException != null)
				{
					msg += ": ";
					msg += err.InnerException.Message;
				}
				res = ResultTuple.CreateFailTuple(msg);
			}


			return res;
		}

		public void CreateActualFileName()
		{
			ActualFileName = CreateFileNameString();
		}


		public string CreateActualFileNameWithPath()
		{
			ActualFileName = CreateFileNameString();
			return Path.Combine(PathToDataFiles, ActualFileName);
		}


		/// <summary>
		/// Joins the prefix stamp, the base name and the suffix stamp with no separators and no
		/// extension. Every invalid file-name character in the base name becomes '_'. For example,
		/// Prefix DateTime with Suffix None gives a stamp in yyyy-MM-ddTHH-mm-ss form directly
		/// followed by the base name. Hyphens stand in for colons in the time part, and
		/// DateTime.Now is read separately for the prefix and the suffix.
		/// </summary>
		private string CreateFileNameString()
		{
			if (SkipFileNameCreation)
				return ActualFileName;

			string fileName = string.Empty;
			switch (Prefix)
			{
				case EnFilenamePrefixSuffix.Date:
					fileName += DateTime.Now.ToString("yyyy-MM-dd");
					break;
				case EnFilenamePrefixSuffix.DateTime:
					fileName += DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");
					break;
				case EnFilenamePrefixSuffix.None:
					break;
			}

			if (StringTools.ContainsInvalidFileChars(BaseFileName))
				fileName += StringTools.ReplaceInvalidFileChars(BaseFileName, '_');
			else
				fileName += BaseFileName;

			switch (Suffix)
			{
				case EnFilenamePrefixSuffix.Date:
					fileName += DateTime.Now.ToString("yyyy-MM-dd");
					break;
				case EnFilenamePrefixSuffix.DateTime:
					fileName += DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss");
					break;
				case EnFilenamePrefixSuffix.None:
					break;
			}

			return fileName;
		}
	}
}
