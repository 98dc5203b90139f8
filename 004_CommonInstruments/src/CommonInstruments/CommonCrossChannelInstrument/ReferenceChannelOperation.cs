using Branelor.DataStream;
using Branelor.MeaConfigurations;
using NorneMex.Core.Streams;
using System;
using System.Collections.Generic;
using System.Linq;
using YAXLib;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Cross Channel Operation Class
    /// This class generates referenced data based on Simple Reference operation
    /// </summary>
    public class SimpleReferenceOperation : CrossChannelOperationType
    {
        /// <summary>
        /// Always replaced as a whole object. Process reads it through both the field and the
        /// SimpleReferenceSettings property.
        /// </summary>
        private SimpleReferenceSettings settings;

        /// <summary>
        /// Type of cross-channel operation
        /// </summary>
        public override CrossChannelOperationTypeEnum Type
        {
            get { return CrossChannelOperationTypeEnum.SimpleReference; }
        }

        /// <summary>
        /// Settings specific to cross-channel operation
        /// </summary>
        public override CrossChannelOperationSettings Settings
        {
            get
            {
                return this.settings;
            }

            set
            {
                // value must not be null. Other operation types are ignored. The cast throws if
                // Type reports SimpleReference on an object of another class.
                if (value.Type == CrossChannelOperationTypeEnum.SimpleReference)
                    this.settings = (SimpleReferenceSettings)value;
            }
        }

        /// <summary>
        /// Settings of the simple reference operation
        /// </summary>
        public SimpleReferenceSettings SimpleReferenceSettings
        {
            get
            {
                return this.settings;
            }

            set
            {
                // Unlike the Settings setter, this setter checks neither type nor null.
                this.settings = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleReferenceOperation"/> class.
        /// </summary>
        public SimpleReferenceOperation()
        {
            this.settings = new SimpleReferenceSettings();
        }

        /// <summary>
        /// When a cross-channel operation will be execute, this function will
        /// compute and returned a new instance of output layout
        /// </summary>
        /// <param name="inputLayout">the input layout</param>
        /// <param name="channelStateMap">the channel state map</param>
        /// <returns>a tuple containing output layout and channel state map</returns>
        public override Tuple<MeaLayout, ChannelStateMap> GetOutputLayout(MeaLayout inputLayout, ChannelStateMap channelStateMap)
        {
            // modification of channel state map for output isnt actually required
            // as we dont change the channel configuration, we only modify the resultant
            // data of a filter by subtracting one corresponding to reference channel

            // modification of the input layout should at best be restricted to the 
            // changing of the mapping type to reference

            MeaLayout outputLayout = MeaLayout.GetMeaLayoutForArray(0, inputLayout);
            // Only the first electrode array is marked. The channel state map is returned
            // unchanged.
            outputLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.First().ArrayCreationType = "SimRef";

            return new Tuple<MeaLayout, ChannelStateMap>(outputLayout, channelStateMap);
        }

        /// <summary>
        /// Process a raw data packet
        /// </summary>
        /// <param name="rawDataPacket">(assert) Raw data packet only containing analog data.</param>
        /// <param name="streamID">(assert) Stream ID only from an analog stream (CMOS-MEA-Experiment).</param>
        /// <returns>new data chunks</returns>
        public override Dictionary<int, DataChunk<int>> Process(RawDataPacket<int> rawDataPacket, StreamID streamID)
        {
            var list = new Dictionary<int, DataChunk<int>>(); // place holder for data chunks

            // Without a reference channel, or when the packet lacks it, the result is empty and
            // every channel is dropped from the output.
            if (this.settings.ReferenceChannel == null || !rawDataPacket.Data.ContainsKey(this.settings.ReferenceChannel.ID))
                return list;

            int[] referenceBuffer = rawDataPacket.Data[this.settings.ReferenceChannel.ID].Data;

            // populate new data in placeholder
            foreach (var ch in this.SimpleReferenceSettings.ChannelDomain.Select(e => e.ID))
            {
                if (rawDataPacket.Data.ContainsKey(ch))
                {
                    int[] buffer = new int[rawDataPacket.Data[ch].Data.Length];
                    int[] containedBuffer = rawDataPacket.Data[ch].Data;

                    // Subtracts sample by sample, so the reference buffer must be at least as long
                    // as each channel buffer. For example, 120 - 100 gives 20. Results outside the
                    // int range wrap in the default unchecked context.
                    for (int j = 0; j < buffer.Length; j++)
                        buffer[j] = containedBuffer[j] - referenceBuffer[j];

                    // ID, timestamp and Last come from the source chunk, so only the sample values
                    // differ from the input.
                    var dataout = new DataChunk<int>(
                        rawDataPacket.Data[ch].ID,
                        rawDataPacket.Data[ch].TimeStamp,
                        rawDataPacket.Data[ch].Last,
                        buffer);

                    list[ch] = dataout;
                }
            }

            return list;
        }
    }
}
