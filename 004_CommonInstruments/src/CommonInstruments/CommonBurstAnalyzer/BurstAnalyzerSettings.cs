using CaldaNor;
using NorneMex.Core;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonBurstAnalyzer
{
	/// <summary>
	/// Contains the settings of the burst analyzer that should be serialized.
	/// </summary>
	public class BurstAnalyzerSettings : InstrumentSettings
	{
		/// <summary>
		/// Constructor. Returns a default setting for the burst analyzer.
		/// </summary>
		// There will always be an initial dummy setting which must be overwritten by the real
		// detector settings when the assigned detector changes.
		public BurstAnalyzerSettings()
			: base()
		{
			// Version is set before the defaults below so that a fresh instance carries it into
			// GetXmlString.
			Version = 3;
			// A new instance always has one placeholder entry in each detector dictionary, so the
			// view model's first-entry lookups find a value before any detector is assigned.
			InitBurstDetectorSettings();
			BurstAnalyzerDisplaySettings = new BranelorDisplayControls.BurstAnalyzerDisplay.BurstAnalyzerDisplaySettings();
			BurstAnalyzerParameterDisplaySettings = new BranelorDisplayControls.BurstAnalyzerParameterDisplay.BurstAnalyzerParameterDisplaySettings();
			NetworkBurstAnalyzerParameterDisplaySettings = new BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay.NetworkBurstAnalyzerParameterDisplaySettings();
			// Defaults to a single parameter; the view model hands this same list to the parameter
			// display.
			AnalyzerParameters = new List<GalteLio.Parameter.EnBurstAnalyzerParameter>() { GalteLio.Parameter.EnBurstAnalyzerParameter.NbOfChannelsInBurst };
		}

		/// <summary>
		/// Current MC_Rack windows layout ("General/Multi linear layout").
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiLinearLayout { get; set; }

		/// <summary>
		/// Current MC_Rack windows layout ("General/Multi well layout").
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool IsMultiWellLayout { get; set; }

		/// <summary>
		/// Burst algorithm settings. The key is the detector serial number.
		/// </summary>
		[YAXSerializeAs("DetectorSettings")]
		[YAXDictionary(
			EachPairName = "Detector",
			KeyName = "SerialNumber",
			ValueName = "Settings",
			SerializeKeyAs = YAXNodeTypes.Attribute)]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		public Dictionary<string, BurstDetectorSettings> DetectorSettings { get; set; }

		/// <summary>
		/// Network algorithm settings. The key is the detector serial number.
		/// </summary>
		[YAXSerializeAs("NetworkBurstDetectorSettings")]
		[YAXDictionary(
			EachPairName = "Detector",
			KeyName = "SerialNumber",
			ValueName = "Settings",
			SerializeKeyAs = YAXNodeTypes.Attribute)]
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		public Dictionary<string, NetworkBurstDetectorSettings> NetworkBurstDetectorSettings { get; set; }

		/// <summary>
		/// Display settings for the burst analyzer.
		/// </summary>
		public BranelorDisplayControls.BurstAnalyzerDisplay.BurstAnalyzerDisplaySettings BurstAnalyzerDisplaySettings { get; private set; }

		/// <summary>
		/// Display settings for the burst analyzer parameter overview.
		/// </summary>
		public BranelorDisplayControls.BurstAnalyzerParameterDisplay.BurstAnalyzerParameterDisplaySettings BurstAnalyzerParameterDisplaySettings { get; private set; }

		/// <summary>
		/// Display settings for the parameter of the network burst analyzer.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
		public BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay.NetworkBurstAnalyzerParameterDisplaySettings NetworkBurstAnalyzerParameterDisplaySettings { get; set; }

		/// <summary>
		/// List of the parameters for the burst analyzer.
		/// </summary>
		public List<GalteLio.Parameter.EnBurstAnalyzerParameter> AnalyzerParameters { get; private set; }

		/// <summary>
		/// Returns or sets a value indicates if the analyzer results must be exported.
		/// </summary>
		[YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
		public bool ExportAnalyzerResults { get; set; }

		/// <summary>
		/// Replaces both dictionaries outright, dropping any entries they held. Used by the
		/// constructor and after deserialization when DetectorSettings came back null.
		/// </summary>
		private void InitBurstDetectorSettings()
		{
			// The "DummySerial" key marks the placeholder that real detector settings are meant to
			// replace.
			this.DetectorSettings = new Dictionary<string, BurstDetectorSettings>()
			{
				{ "DummySerial", new BurstDetectorSettings(true) }
			};
			this.NetworkBurstDetectorSettings = new Dictionary<string, NetworkBurstDetectorSettings>()
			{
				{ "DummySerial", new NetworkBurstDetectorSettings(true) }
			};
		}

		/// <summary>
		/// Gets the settings as a XML string to be saved with the other instruments' settings.
		/// </summary>
		/// <returns>The serialized settings string.</returns>
		public override string GetXmlString()
		{
			// Built from the concrete type so that the YAX attributes declared on this class drive
			// the XML layout.
			var serializer = new YAXSerializer(typeof(BurstAnalyzerSettings));
			return serializer.Serialize(this);
		}

		/// <summary>
		/// Deserializes back settings from a string stored in a XML file.
		/// </summary>
		/// <param name="xmlSettingsNodeString">The string to deserialize from.</param>
		/// <param name="settings">The resulting settings object, if successful.</param>
		/// <returns>True, if the settings could be deserialized, otherwise false.</returns>
		public ResultTuple FromXmlString(string xmlSettingsNodeString, out BurstAnalyzerSettings settings)
		{
			// The result goes to the out parameter, not to this instance; this instance is left
			// untouched.
			var resultTuple = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings);
			// A missing DetectorSettings node reads as null (DefaultValue = null). Only that
			// dictionary is checked, yet both are rebuilt, so a NetworkBurstDetectorSettings read
			// from the file is replaced too.
			if (resultTuple.IsOK() && settings.DetectorSettings == null)
				settings.InitBurstDetectorSettings();

			return resultTuple;
		}
	}
}
