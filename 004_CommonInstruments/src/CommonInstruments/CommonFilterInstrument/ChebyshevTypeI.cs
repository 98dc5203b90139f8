using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// View model of <see cref="FamilyType.ChebyshevTypeI"/>
    /// </summary>
    public class ChebyshevTypeI : FilterFamilyTypeVM
    {
        /// <summary>
        /// Gets instanse of <see cref="FamilyType.ChebyshevTypeI"/> assosiated with current <see cref="ChebyshevTypeI"/>
        /// </summary>
        public override FamilyType Type => FamilyType.ChebyshevTypeI;

        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            // This is display text only. Equality compares Type, so this text can change without
            // breaking lookups.
            return "Chebyshev Type I";
        }
    }
}
