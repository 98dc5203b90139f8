/*
 * Holds the PSTH instrument settings that YAXLib saves to and loads from XML. The constructor sets
 * version 1, a trigger setup dictionary with one "DummySerial" entry, fixed lists of selectable
 * pre- and post-trigger values, an empty headstage offset dictionary and new display settings.
 * FromXmlString deserializes the settings and, only when that succeeds, replaces a null offset
 * dictionary with an empty one. GetXmlString serializes the whole object back. Most stored members
 * use Ignore with a default value, so XML that lacks them still loads.
 */
using BranelorDisplayControls.PsthDisplay;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Utilities;
using CaldaNor;
using System;
using System.Collections.Generic;
using YAXLib;

namespace LorreNia.BranelorPSTH
{
    public class PsthInstrumentSettings : InstrumentSettings
    {
        public const long DefaultPreTrigger  = 0;
        public const long DefaultPostTrigger = 100;
        public const string TriggerEventDefault = "N/A";

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// A missing element is set to the null DefaultValue here. Each pair is written as an
        /// "Array" element with a Name attribute and an Offset child element.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "Offset", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        public Dictionary<string, int> HeadstageOffsetDictionary { get; set; }

        /// <summary>
        /// These are the choices offered for selection, not saved values. They are set once in the
        /// constructor and are excluded from XML.
        /// </summary>
        [YAXDontSerialize]
        public List<long> AvailablePreTrigger { get; }

        [YAXDontSerialize]
        public List<long> AvailablePostTrigger { get; }

        /// <summary>
        /// The saved pre-trigger selections, one PreTrigger element each. If the element is missing
        /// the list stays null, because FromXmlString does not replace it.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "PreTrigger")]
        public List<long> PreTriggers { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXCollection(YAXCollectionSerializationTypes.Recursive, EachElementName = "PostTrigger")]
        public List<long> PostTriggers { get; set; }

        public PsthDisplaySettings PsthDisplaySettings { get; private set; }

        /// <summary>
        /// Written under the TriggerSetupPerArray element, one "Array" element per entry with the
        /// key as its Name attribute.
        /// </summary>
        [YAXDictionary(EachPairName = "Array", KeyName = "Name", ValueName = "TriggerSetup", SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element)]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        [YAXSerializeAs("TriggerSetupPerArray")]
        public Dictionary<string/*arrayName*/, TriggerSetup> TriggerSetupDictionary { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsNotificationVisibleInApplication { get; set; }

        public PsthInstrumentSettings()
            : base()
        {
            Version = 1;
            InitDefaultTriggerSetupDictionary();

            // Pre-trigger choices run from 0 to 50. Post-trigger choices run from 10 to 1000 and
            // include DefaultPostTrigger (100).
            AvailablePreTrigger = new List<long> { 0, 1, 2, 5, 10, 20, 30, 40, 50 };
            AvailablePostTrigger = new List<long> { 10, 20, 30, 40, 50, 60, 70, 80, 90, DefaultPostTrigger,
                200, 300, 400, 500, 600, 700, 800, 900, 1000 };
            HeadstageOffsetDictionary = new Dictionary<string, int>();

            PsthDisplaySettings = new PsthDisplaySettings();
        }

        private void InitDefaultTriggerSetupDictionary()
        {
            TriggerSetupDictionary = new Dictionary<string, TriggerSetup>
            {
                { "DummySerial", new TriggerSetup() }
            };
        }

        /// <summary>
        /// ThrowErrorsOnly makes errors throw, while warnings, such as those for ignored missing
        /// members, do not. The outcome comes back as the ResultTuple and the object through the
        /// out parameter.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out PsthInstrumentSettings settings)
        {
            ResultTuple result = YaxSerialization.FromXmlString<PsthInstrumentSettings>(xmlSettingsNodeString, out settings, YAXLib.YAXExceptionHandlingPolicies.ThrowErrorsOnly);

            // There might be no saved settings in the settings nodes in older branelor files
            if (result.IsOK() 
                && settings.HeadstageOffsetDictionary == null)
            {
                settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
            }
            return result;
        }

        /// <summary>
        /// Members marked YAXDontSerialize, which are the two Available lists, are left out of the
        /// XML.
        /// </summary>
        public override string GetXmlString()
        {
            YAXLib.YAXSerializer ser = new YAXLib.YAXSerializer(typeof(PsthInstrumentSettings));
            return ser.Serialize(this);
        }
    }
}
