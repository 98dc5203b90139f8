namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Base of the settings of a cross-channel operation. </summary>
   public abstract class CrossChannelOperationSettings
   {
      /// <summary> Type of the cross-channel operation these settings belong to </summary>
      public abstract CrossChannelOperationTypeEnum Type { get; }

      /// <summary> Instantiates a deep copy of the settings. </summary>
      public abstract CrossChannelOperationSettings GetDeepCopy();
   }
}
