using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Holds the settings for a complex reference operation: the average of the reference channels is subtracted from the channel domain. </summary>
   [YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
   public class ComplexReferenceSettings : ReferenceOperationSettings
   {
      [YAXSerializableField]
      [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = null)]
      private List<ChannelIdentifier> referenceChannels;

      /// <summary> The channels whose average is the reference. </summary>
      public List<ChannelIdentifier> ReferenceChannels
      {
         get { return referenceChannels; }
      }

      public override CrossChannelOperationTypeEnum Type
      {
         get { return CrossChannelOperationTypeEnum.ComplexReference; }
      }

      public override CrossChannelOperationSettings GetDeepCopy()
      {
         return new ComplexReferenceSettings(ReferenceChannels, ChannelDomain);
      }

      public ComplexReferenceSettings()
      {
         referenceChannels = new List<ChannelIdentifier>();
      }

      public ComplexReferenceSettings(IEnumerable<ChannelIdentifier> references, IEnumerable<ChannelIdentifier> channels)
         : base(channels)
      {
         referenceChannels = new List<ChannelIdentifier>();
         if (references != null)
         {
            foreach (var reference in references)
            {
               referenceChannels.Add(new ChannelIdentifier(reference.ID, reference.Label));
            }
         }
      }
   }
}
