/*
 * Holds the spike explorer's settings, including a nested display settings object, and converts
 * them to and from XML through YAXLib helpers. FromXmlString builds a new instance from XML and
 * returns it through the out parameter alongside a result; GetXmlString serializes the current
 * instance.
 */
using BranelorDisplayControls.SpikeDisplay;
using NorneMex;
using NorneMex.Utilities;
using ExplorerPlugins.ValreMex;
using System;
using CaldaNor;
using YAXLib;

namespace ExplorerPlugins.EvraNo
{
    public class SpikeExplorerSettings : ExplorerSettingsWithEvents
    {
        public SpikeExplorerDisplaySettings SpikeExplorerDisplaySettings { get; set; }

        public SpikeExplorerSettings()
            : base()
        {
            Version = 1;
            SpikeExplorerDisplaySettings = new SpikeExplorerDisplaySettings();
        }
        
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeExplorerSettings settings)
        {
            // ThrowWarningsAndErrors makes YAXLib raise on deserialization warnings as well as
            // errors.
            return YaxSerialization.FromXmlString<SpikeExplorerSettings>(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }

    }
}
