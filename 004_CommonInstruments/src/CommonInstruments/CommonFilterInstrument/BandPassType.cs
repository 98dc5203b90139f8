/*
 * Represents the band-pass filter choice: it reports FilterType.BandPass and displays as "Band
 * Pass".
 */
using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    public class BandPassType : FilterTypeVM
    {
        public override FilterType Type { get { return FilterType.BandPass; } }
        
        public override string ToString()
        {
            return "Band Pass";
        }
    }
}
