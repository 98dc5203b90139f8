/*
 * Bin spike parameters. Frequency = 1 and Number = 2 match EnAllSpikeAnalyzerParameter, so integer
 * casts keep the names.
 */
namespace GalteLio.Parameter
{
    public enum EnSpikeAnalyzerBinParameter
    {
        [ParameterDescription("Frequency", 1d, "Hz", 3)]
        Frequency = 1,
        [ParameterDescription("Number", 1d, "-", 0)]
        Number = 2,
    }
}
