using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonCrossChannelInstrument
{
   /// <summary> Computes the average signal of all references and subtracts it from the channels of the channel domain in the provided input data. </summary>
   public class ComplexReferenceOperation : CrossChannelOperationType
   {
      /// <summary>
      /// Assigned by both Settings setters and replaced by ComplexReferenceSettings even when null;
      /// the constructor makes sure it starts non-null.
      /// </summary>
      private ComplexReferenceSettings settings;

      public override CrossChannelOperationTypeEnum Type => CrossChannelOperationTypeEnum.ComplexReference;

      public override CrossChannelOperationSettings Settings
      {
         get => settings;
         set
         {
            // Settings of any other operation type are silently ignored, and the current settings
            // stay. A null value throws here because Type is read first.
            if (value.Type == CrossChannelOperationTypeEnum.ComplexReference)
            {
               settings = (ComplexReferenceSettings)value;
            }
         }
      }

      public ComplexReferenceSettings ComplexReferenceSettings
      {
         get => settings;
         set => settings = value;
      }

      public ComplexReferenceOperation()
      {
         settings = new ComplexReferenceSettings();
      }

      /// <summary>
      /// Marks the first electrode array of the given input layout as a complex reference array.
      /// </summary>
      /// <param name="inputLayout">Layout of the data acquisition system, that lets the method know the available channels of the input data array.</param>
      /// <param name="channelStateMap">Current map of channels that are in use.</param>
      /// <returns>A tuple containing the modified input layout and the unchanged channel state map.</returns>
      public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
      {
         MeaLayout modifiedOutputLayout = MeaLayout.GetMeaLayoutForArray(0, inputLayout);

         ElectrodeArrayInfo outputElectrodeInfo = modifiedOutputLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First();
         outputElectrodeInfo.ArrayCreationType = "ComRef";

         return new Tuple<MeaLayout, ChannelStateMap>(modifiedOutputLayout, channelStateMap);
      }


      public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
      {
         var result = new Dictionary<int, DataChunk<int>>();
         // Without reference channels the result is empty, so no channel of the domain is passed
         // on.
         if (settings.ReferenceChannels.Count > 0)
         {
            // Only references present in this packet are averaged; if none are present, the packet
            // yields no output.
            var currentRefs = settings.ReferenceChannels.Where(channel => rawDataPacket.Data.ContainsKey(channel.ID)).Select(channel => channel.ID).ToList();
            if(currentRefs.Count <= 0)
            {
               return result;
            }
            var averageData = AverageData(currentRefs, rawDataPacket);
            // Domain channels missing from the packet are skipped, and channels outside the domain
            // never appear in the result.
            foreach (int channelID in settings.ChannelDomain.Select(channel => channel.ID))
            {
               if (rawDataPacket.Data.ContainsKey(channelID))
               {
                  var iterate = new int[rawDataPacket.Data[channelID].Data.Length];
                  var data = rawDataPacket.Data[channelID].Data;
                  for (int k = 0; k < iterate.Length; k++)
                  {
                     // Indexing the average by this channel's length assumes the first reference
                     // has at least as many samples; a shorter one throws.
                     iterate[k] = data[k] - averageData[k];
                  }
                  var dataChunk = new DataChunk<int>(rawDataPacket.Data[channelID].ID, rawDataPacket.Data[channelID].TimeStamp, rawDataPacket.Data[channelID].Last, iterate);
                  result[channelID] = dataChunk;
               }
            }
         }

         return result;
      }

      private int[] AverageData(IEnumerable<int> channels, RawDataPacket<int> rawDataPacket)
      {
         int channelCount = channels.Count();
         // The reference's own array is returned without averaging; it is only read afterwards. A
         // single reference that is also in the domain comes out as all zeros.
         if (channelCount == 1)
         {
            return rawDataPacket.Data[channels.First()].Data;
         }

         // Every reference is read over the first reference's length, so a shorter reference
         // throws.
         int dataLength = rawDataPacket.Data[channels.First()].Data.Length;
         double[] averageData = new double[dataLength];
         // Each sample adds value / n. For references at 2 and 3, 0.5*2 + 0.5*3 = 2.5.
         double multiplicator = 1.0/channelCount;
         foreach (var channel in channels)
         {
            var data = rawDataPacket.Data[channel].Data;
            for (int i = 0; i < dataLength; i++)
            {
               averageData[i] += multiplicator * data[i];
            }
         }
         int[] result = new int[dataLength];
         for (int i = 0; i < dataLength; i++)
         {
            // Math.Round rounds halves to the even neighbour by default, so 2.5 becomes 2 and 3.5
            // becomes 4.
            result[i] = (int)Math.Round(averageData[i]);
         }
         return result;
      }
   }
}
