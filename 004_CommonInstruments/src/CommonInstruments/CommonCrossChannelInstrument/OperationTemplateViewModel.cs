using System;
using System.Linq.Expressions;
using WpfTools.MVVM;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> ViewModel of the operation template of the pairwise channel operation: f1 * ch1 +/- f2 * ch2. </summary>
   public class OperationTemplateViewModel : ViewModelBase
   {
      private double factor1 = 1.0;
      private double factor2 = 1.0;
      private string operation = SinglePairwiseChannelOperation.Token[SinglePairwiseChannelOperation.TokenTypes.Subtract];

      /// <summary> Coefficient of the first channel </summary>
      public double Factor1
      {
         get { return factor1; }
         set { factor1 = value; OnChanged(nameof(Factor1)); }
      }

      /// <summary> Coefficient of the second channel </summary>
      public double Factor2
      {
         get { return factor2; }
         set { factor2 = value; OnChanged(nameof(Factor2)); }
      }

      /// <summary> "+" or "-" </summary>
      public string Operation
      {
         get { return operation; }
         set { operation = value; OnChanged(nameof(Operation)); }
      }

      /// <summary> The template as expression of ch1 and ch2. </summary>
      public Expression<Func<double, double, double>> GetOperationAsExpression()
      {
         return SinglePairwiseChannelOperation.GetOperationAsExpression(Factor1, Factor2, Operation);
      }
   }
}
