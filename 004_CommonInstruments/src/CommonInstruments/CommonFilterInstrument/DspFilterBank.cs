using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using LorreNia.BranelorFilterInstrument;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// One Branelor.DspFilterNet filter per channel, designed from the filter parameter of the channel's array.
    /// The filters keep their state from packet to packet.
    /// </summary>
    public class DspFilterBank
    {
        private readonly Dictionary<int, DspFilter> filters = new Dictionary<int, DspFilter>();
        private readonly Dictionary<int, FilterParameter> parameterPerChannel = new Dictionary<int, FilterParameter>();
        private FilterParameter defaultParameter;
        private double sampleRate;

        /// <summary>
        /// Sets the filter parameter of the channels (channels not named get the default parameter) and the sample rate;
        /// the filters are designed anew.
        /// </summary>
        public void Set(FilterParameter defaultFilterParameter, IDictionary<int, FilterParameter> filterParameterPerChannel, decimal sampleFrequency)
        {
            filters.Clear();
            parameterPerChannel.Clear();
            if (filterParameterPerChannel != null)
            {
                foreach (var pair in filterParameterPerChannel)
                {
                    parameterPerChannel[pair.Key] = pair.Value;
                }
            }
            defaultParameter = defaultFilterParameter;
            sampleRate = (double)sampleFrequency;
        }

        /// <summary>
        /// Filters the channels of the packet; no packet (no data yet) gives no packet.
        /// </summary>
        public RawDataPacket<int> Process(RawDataPacket<int> packet)
        {
            if (packet == null)
            {
                return null;
            }

            var filtered = new Dictionary<int, DataChunk<int>>();
            foreach (var pair in packet.Data)
            {
                DataChunk<int> chunk = pair.Value;
                filtered[pair.Key] = new DataChunk<int>(chunk.ID, chunk.TimeStamp, chunk.Last, GetFilter(pair.Key).Process(chunk.Data));
            }

            return new RawDataPacket<int>(packet.From, packet.To, filtered);
        }

        private DspFilter GetFilter(int channelID)
        {
            if (!filters.TryGetValue(channelID, out DspFilter filter))
            {
                FilterParameter p = parameterPerChannel.TryGetValue(channelID, out FilterParameter channelParameter) ? channelParameter : defaultParameter;
                filter = new DspFilter(p.FilterFamilyType, p.FilterPassType, p.Order, sampleRate, (double)p.Frequency, (double)p.Bandwidth, (double)p.ResonanceFrequency, (double)p.RippleDb);
                filters[channelID] = filter;
            }

            return filter;
        }
    }
}
