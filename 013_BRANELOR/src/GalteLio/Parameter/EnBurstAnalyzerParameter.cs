/*
 * Burst analysis parameters, each tagged with a label, a number, a unit string and an integer. The
 * label of SpikeCount is "Count", and that of NbOfChannelsInBurst is "Channels in Burst".
 */
namespace GalteLio.Parameter
{
    public enum EnBurstAnalyzerParameter
    {
        [ParameterDescription("Duration", 1000d, "ms", 2)]
        Duration = 0,
        [ParameterDescription("Count", 1d, "-", 0)]
        SpikeCount = 1,
        [ParameterDescription("Frequency", 1d, "Hz", 3)]
        SpikeFrequency = 2,
        [ParameterDescription("Channels in Burst", 1d, "-", 0)]
        NbOfChannelsInBurst = 3
    }
}
