namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Pass type of a filter.
    /// </summary>
    public enum FilterType
    {
        LowPass,
        HighPass,
        BandPass,
        BandStop
    }
}
