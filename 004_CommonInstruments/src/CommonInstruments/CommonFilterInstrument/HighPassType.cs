using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Represents the high-pass filter choice: it reports FilterType.HighPass and displays as "High
    /// Pass".
    /// </summary>
    public class HighPassType : FilterTypeVM
    {
        public override FilterType Type { get { return FilterType.HighPass; } }
        
        public override string ToString()
        {
            return "High Pass";
        }
    }
}
