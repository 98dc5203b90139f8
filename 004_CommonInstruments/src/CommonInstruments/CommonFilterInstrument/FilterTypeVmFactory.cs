/*
 * Maps a FilterType to a new low-pass, high-pass or band-pass view model; any other value gives
 * null, so callers have to check the result.
 */
using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    public static class FilterTypeVmFactory
    {
        public static FilterTypeVM GetFilterTypeVM(FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.LowPass:
                    return new LowPassType();
                case FilterType.HighPass:
                    return new HighPassType();
                case FilterType.BandPass:
                    return new BandPassType();
                default:
                    return null;
            }
        }
    }
}
