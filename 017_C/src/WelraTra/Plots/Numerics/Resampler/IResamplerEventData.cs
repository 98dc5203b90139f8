using WelraTra.Plots.Series;
using System.Collections.Generic;

namespace WelraTra.Plots.Numerics.Resampler
{
    interface IResamplerEventData
    {
        long XMin { get; }
        long XMax { get; }
        decimal BufferLength { get; set; }

        /// <summary>
        /// Timestamps are grouped under int keys as long ticks; currentTick is passed apart from
        /// the stamps.
        /// </summary>
        void AddEventTimeStamps(Dictionary<int, List<long>> timeStamps, long currentTick);
        Dictionary<int, List<long>> GetAllBufferedEventTimeStamps(); // return copy of internally buffered to be able to create new channelseries as well
        /// <summary>
        /// Takes no resampling type or sample rate, unlike the continuous-data resampler.
        /// </summary>
        IChannelPointSeries ResampleSignal(Int64Range tickRange, double channelViewportWidth);

        /// <summary>
        /// Data is cleared, series is emptied -> new data can be added to IResampler instance again
        /// </summary>
        void Clear();

        /// <summary>
        /// True is signal buffer is epmty, no data was added
        /// </summary>
        /// <returns></returns>
        bool IsEmpty();

        /// <summary>
        /// Provides current data count
        /// </summary>
        int Count();
    }
}
