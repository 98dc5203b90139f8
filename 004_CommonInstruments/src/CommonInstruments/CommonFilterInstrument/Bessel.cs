using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// View model of <see cref="FamilyType.Bessel"/>
    /// </summary>
    public class Bessel : FilterFamilyTypeVM
    {
        /// <summary>
        /// Gets instanse of <see cref="FamilyType.Bessel"/> assosiated with current <see cref="Bessel"/>
        /// </summary>
        public override FamilyType Type => FamilyType.Bessel;

        /// <summary>
        /// Bessel reports down-sampling as applicable, the same as Butterworth and Chebyshev Type
        /// I.
        /// </summary>
        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            return "Bessel";
        }
    }
}
