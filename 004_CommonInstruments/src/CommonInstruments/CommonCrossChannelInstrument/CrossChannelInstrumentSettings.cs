/*
 * Holds the persisted configuration of a cross-channel instrument and converts it to and from XML
 * with YAXLib. This configuration covers the layout flags, per-array head stage offsets, per-array
 * operation settings, and the input and output display settings. The constructor fills every
 * reference-typed member with an empty instance. FromXmlString repeats that after reading, so
 * callers get non-null dictionaries and display settings whenever the result is OK.
 */
using Branelor.MeaConfigurations;
using CaldaNor;
using BranelorDisplayControls;
using NorneMex.Core.Instruments.Accessories;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   public class CrossChannelInstrumentSettings : InstrumentSettings
   {
      /// <summary>
      /// Ignore policy: XML without this element still loads, and the flag falls back to false.
      /// </summary>
      [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
      public bool IsMultiLinearLayout { get; set; }

      [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
      public bool IsMultiWellLayout { get; set; }

      /// <summary> Needed to be able to determine the offsets between the arrays. </summary>
      [YAXDictionary(SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element, EachPairName = "Array", KeyName = "Name", ValueName = "Offset")]
      [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
      public Dictionary<string, int> HeadstageOffsetDictionary { get; set; }

      /// <summary>
      /// Keyed by array name, the whole map is written under a CrossChannelOperations element. Each
      /// pair becomes an Array element, with the key as its Name attribute and the operation
      /// settings as a CrossChannelOperation child.
      /// </summary>
      [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
      [YAXSerializeAs("CrossChannelOperations")]
      [YAXDictionary(SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element, EachPairName = "Array", KeyName = "Name", ValueName = "CrossChannelOperation")]
      public Dictionary<string, CrossChannelOperationSettings> CrossChannelOperationSettingsPerArray { get; set; }

      [YAXErrorIfMissed(YAXExceptionTypes.Ignore)]
      public DataDisplaySettings InputDataDisplaySettings { get; set; }

      /// <summary>
      /// A missing output element is reported as a warning instead of being ignored as for the
      /// input settings. Under ThrowErrorsOnly in FromXmlString, that warning does not abort
      /// loading.
      /// </summary>
      [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
      public DataDisplaySettings OutputDataDisplaySettings { get; set; }

      public CrossChannelInstrumentSettings()
      {
         Version = 3;
         InputDataDisplaySettings = new DataDisplaySettings();
         OutputDataDisplaySettings = new DataDisplaySettings();
         CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
         HeadstageOffsetDictionary = new Dictionary<string, int>();
      }
      
      public override string GetXmlString()
      {
         return Branelor.MeaConfigurations.YaxSerialization.ToXmlString(this);
      }
      
      public static ResultTuple FromXmlString(string xmlSettingsNodeString, out CrossChannelInstrumentSettings settings)
      {
         ResultTuple result = Branelor.MeaConfigurations.YaxSerialization.FromXmlString(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);
         if (result.IsOK())
         {
            // Both dictionaries default to null when their element is missing, and the display
            // settings can also come back null. Each null is replaced with an empty instance to
            // restore the same non-null state the constructor sets up.
            if (settings.InputDataDisplaySettings == null)
            {
               settings.InputDataDisplaySettings = new DataDisplaySettings();
            }
            if (settings.OutputDataDisplaySettings == null)
            {
               settings.OutputDataDisplaySettings = new DataDisplaySettings();
            }
            if (settings.CrossChannelOperationSettingsPerArray == null)
            {
               settings.CrossChannelOperationSettingsPerArray = new Dictionary<string, CrossChannelOperationSettings>();
            }
            if (settings.HeadstageOffsetDictionary == null)
            {
               settings.HeadstageOffsetDictionary = new Dictionary<string, int>();
            }
         }
         return result;
      }
   }
}
