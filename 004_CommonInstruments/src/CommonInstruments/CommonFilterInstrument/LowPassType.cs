using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Represents the low-pass filter choice: it reports FilterType.LowPass and displays as "Low
    /// Pass".
    /// </summary>
    public class LowPassType : FilterTypeVM
    {
        public override FilterType Type { get { return FilterType.LowPass; } }
        
        public override string ToString()
        {
            return "Low Pass";
        }
    }
}
