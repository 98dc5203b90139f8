/*
 * Creates a new operation instance that matches the Type of the given settings and hands it those
 * settings. Complex reference and pairwise types get their own operation, and every other type
 * falls back to a simple reference operation.
 */
namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Creates the cross-channel operation that fits given settings. </summary>
   public static class CrossChannelOperationTypeFactory
   {
      public static CrossChannelOperationType GetCrossChannelOperationType(CrossChannelOperationSettings settings)
      {
         CrossChannelOperationType operation;
         switch (settings.Type)
         {
            case CrossChannelOperationTypeEnum.ComplexReference:
               operation = new ComplexReferenceOperation();
               break;
            case CrossChannelOperationTypeEnum.PairwiseChannel:
               operation = new PairwiseChannelOperation();
               break;
            default:
               operation = new SimpleReferenceOperation();
               break;
         }
         operation.Settings = settings;
         return operation;
      }
   }
}
