/*
 * Holds the spike detector's persisted settings: one SpikeDetectorParameter per detector keyed by
 * serial number, plus display settings, a channel state map, multiwell layout and a measure time,
 * all converted to and from XML with YAXLib. The constructor and FromXmlString both keep
 * DetectorSettings from staying null by falling back to a single "DummySerial" entry. As a result,
 * Count is at least 1 after either path, and per-array lookups always have a parameter set to
 * read.
 */
using System;
using System.Collections.Generic;
using YAXLib;
using NorneMex.Core.Instruments.Accessories;
using CaldaNor;
using NorneMex.Utilities;
using NorneMex.Core.Streams;
using BranelorDisplayControls.SpikeDetectorOnlineDisplay;
using CyriVan;

namespace CommonInstruments.CommonSpikeDetector
{
    public class SpikeDetectorSettings : InstrumentSettings
    {
        /// <summary>
        /// A missing attribute in older XML is not an error; the flag loads as false.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// Each pair is written as a Detector element with the serial number as an attribute and
        /// the parameters as a child element. When the node is absent, the property loads as null
        /// and FromXmlString replaces it.
        /// </summary>
        [YAXDictionaryAttribute(EachPairName = "Detector", KeyName = "SerialNumber", ValueName = "Settings", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        [YAXSerializeAs("DetectorSettings")]
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public Dictionary<string, SpikeDetectorParameter> DetectorSettings { get; set; }
        public SpikeDetectorDisplaySettings SpikeDetectorDisplaySettings { get; private set; }
        public ChannelStateMap ChannelStateMap { get; set; }
        public MultiwellLayoutSettings MultiwellLayoutSettings { get; private set; }

        /// <summary>
        /// Not written to XML, and reads 0 while DetectorSettings is null. A value above 1 is what
        /// the view model treats as a multi-array layout.
        /// </summary>
        [YAXDontSerialize]
        public int Count => (DetectorSettings != null) ? DetectorSettings.Count : 0;
        public long MeasureTime { get; set; }

        /// <summary> Standard constructor for Spike Settings. Sets all Parameters to standard values.</summary>
        public SpikeDetectorSettings()
        {
            Version = 3;

            MeasureTime = 500000;
            SpikeDetectorDisplaySettings = new SpikeDetectorDisplaySettings();

            MakeDummyDetectionParameters();
            MultiwellLayoutSettings = new MultiwellLayoutSettings();
        }

        /// <summary>
        /// Replaces any existing map with exactly one default parameter set, so Count becomes 1.
        /// </summary>
        public void MakeDummyDetectionParameters()
        {
            DetectorSettings = new Dictionary<string, SpikeDetectorParameter>() { { "DummySerial", new SpikeDetectorParameter() } };
        }

        public override string GetXmlString()
        {
            var serializer = new YAXSerializer(typeof(SpikeDetectorSettings));
            return serializer.Serialize(this);
        }

        /// <summary> Static Method for deserialization. It works like a constructor.</summary>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeDetectorSettings settings)
        {
            // With ThrowErrorsOnly, YAXLib throws on errors but lets warnings pass.
            ResultTuple result = YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
            // Defaults are patched in only on success; on failure the out value is returned as the
            // deserializer left it.
            if (result.IsOK())
            {
                // Display sub-settings missing from the XML are replaced with fresh defaults, so
                // later display code does not meet null parts.
                if (settings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting == null)
                    settings.SpikeDetectorDisplaySettings.RawDataSpikeTsDisplaySetting = new BranelorDisplayControls.SpikeDetectorOnlineDisplay.SpikeTsDisplay.RawDataSpikeTsDisplaySetting();
                if (settings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings == null)
                    settings.SpikeDetectorDisplaySettings.SpikeCutoutDisplaySettings = new BranelorDisplayControls.SpikeDetectorOnlineDisplay.CutoutDisplay.SpikeCutoutDisplaySettings();
                if (settings.DetectorSettings == null)
                    settings.MakeDummyDetectionParameters();
            }
            return result;
        }
    }
}
