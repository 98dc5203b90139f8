/*
 * Carries the ChannelSeriesUpdateType flags of a change to ChannelSeriesChanged handlers; only the
 * constructor sets them.
 */
using System;

namespace WelraTra.Plots.Series
{
    public class ChannelSeriesChangedEventArgs : EventArgs
    {
        public ChannelSeriesUpdateType ChannelSeriesUpdateType { get; private set; }

        public ChannelSeriesChangedEventArgs(ChannelSeriesUpdateType channelSeriesUpdateType)
        {
            ChannelSeriesUpdateType = channelSeriesUpdateType;
        }
    }
}
