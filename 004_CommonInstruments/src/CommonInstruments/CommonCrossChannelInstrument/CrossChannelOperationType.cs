using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Base of the cross-channel operations: computes new channels from the channels of a raw data packet. </summary>
   public abstract class CrossChannelOperationType
   {
      /// <summary> Type of the cross-channel operation </summary>
      public abstract CrossChannelOperationTypeEnum Type { get; }

      /// <summary> Settings of the cross-channel operation </summary>
      public abstract CrossChannelOperationSettings Settings { get; set; }

      /// <summary> Computes the output layout and channel state map of the operation from its input layout. </summary>
      public abstract Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap);

      /// <summary> Processes a raw data packet and returns the new data chunks by channel ID. </summary>
      public abstract Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID);
   }
}
