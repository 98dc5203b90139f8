/*
 * Holds the spike sorter's persisted settings, which at version 1 are only its display settings,
 * and converts them to and from XML with YAXLib. Loading uses ThrowWarningsAndErrors, so, unlike
 * the spike detector settings, warnings also raise an exception.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using System;
using YAXLib;
using BranelorDisplayControls.SpikeSorterDisplay;

namespace CommonInstruments.CommonSpikeSorter
{
    public class SpikeSorterSettings : InstrumentSettings
    {
        public SpikeSorterDisplaySettings SpikeSorterDisplaySettings { get; set; }

        public SpikeSorterSettings()
        {
            Version = 1;
            SpikeSorterDisplaySettings = new SpikeSorterDisplaySettings();
        }

        public override string GetXmlString()
        {
            var serializer = new YAXSerializer(typeof(SpikeSorterSettings));
            return serializer.Serialize(this);
        }

        public static CaldaNor.ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeSorterSettings settings)
        {
            return YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }
    }
}
