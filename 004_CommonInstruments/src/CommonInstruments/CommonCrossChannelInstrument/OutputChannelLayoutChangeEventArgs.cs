using System;
using WelraTra.Plots.Series;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Event arguments of a changed output channel layout of a cross-channel operation. </summary>
   public class OutputChannelLayoutChangeEventArgs : EventArgs
   {
      /// <summary> The new output channel layout (null: none) </summary>
      public IChannelLayoutDescription Layout { get; private set; }

      public OutputChannelLayoutChangeEventArgs(IChannelLayoutDescription layout)
      {
         Layout = layout;
      }
   }
}
