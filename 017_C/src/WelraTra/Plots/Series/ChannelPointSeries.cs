/*
 * Stores resampled points for each channel id, for rendering, with the set of channels fixed when
 * it is built. Points are appended to a channel and read back by channel and index, and GetYRange
 * covers every point of every channel.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WelraTra.Plots.Numerics;

namespace WelraTra.Plots.Series
{
    public class ChannelPointSeries : IChannelPointSeries
    {
        private IDictionary<int, List<IResamplePoint>> channels;

        public ChannelPointSeries(List<int> channelIDs, int capacity)
        {
            this.channels = new Dictionary<int, List<IResamplePoint>>();
            foreach (var channel in channelIDs)
            {
                // A repeated id replaces the earlier list and so yields a single channel; capacity
                // only preallocates each list.
                this.channels[channel] = new List<IResamplePoint>(capacity);
            }
        }

        public List<int> Channels
        {
            get
            {
                var result = new List<int>();
                foreach (var channel in this.channels.Keys)
                {
                    result.Add(channel);
                }
                return result;
            }
        }

        public int GetCount(int channelID)
        {
            // An unknown channel counts as empty here, whereas the indexer and AddPointToChannel
            // throw KeyNotFoundException for it.
            return this.channels.ContainsKey(channelID) ? this.channels[channelID].Count : 0;
        }

        public IResamplePoint this[int channel, int index]
        {
            get { return this.channels[channel][index]; }
        }

        public void AddPointToChannel(int channel, IResamplePoint point)
        {
            this.channels[channel].Add(point);
        }

        /// <summary>
        /// The range from the smallest Ymin to the largest Ymax of the points of all channels (undefined without points).
        /// </summary>
        public DoubleRange GetYRange()
        {
            // Starts inverted so the first point sets both ends; with no points the range stays
            // (MaxValue, MinValue).
            var yMin = double.MaxValue;
            var yMax = double.MinValue;
            foreach (var points in this.channels.Values)
            {
                foreach (var point in points)
                {
                    yMin = System.Math.Min(yMin, point.Ymin);
                    yMax = System.Math.Max(yMax, point.Ymax);
                }
            }
            return new DoubleRange(yMin, yMax);
        }
    }
}
