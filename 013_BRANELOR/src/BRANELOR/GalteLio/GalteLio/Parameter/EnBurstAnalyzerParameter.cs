namespace GalteLio.Parameter
{
    public enum EnBurstAnalyzerParameter
    {
        [ParameterDescription("Duration", 1000d, "ms", 2)]
        Duration = 0,
        [ParameterDescription("Count", 1d, "-", 0)]
        Count = 1,
        [ParameterDescription("Frequency", 1d, "Hz", 3)]
        Frequency = 2
    }
}
