/*
 * Spike analysis parameters, each tagged with a label, a number, a unit string and an integer. Isi
 * is 0, Frequency 1 and Number 2.
 */
namespace GalteLio.Parameter
{
    public enum EnAllSpikeAnalyzerParameter
    {
        [ParameterDescription("Isi", 1000d, "ms", 2)]
        Isi = 0,
        [ParameterDescription("Frequency", 1d, "Hz", 3)]
        Frequency = 1,
        [ParameterDescription("Number", 1d, "-", 1)]
        Number = 2,
    }
}
