/*
 * Kind of data a channel series holds: sampled values or event data.
 */
namespace WelraTra.Plots.Series
{
    public enum ChannelSeriesType
    {
        SampledData,
        EventData
    }
}
