using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// View model of <see cref="FamilyType.Notch"/>
    /// </summary>
    public class Notch : FilterFamilyTypeVM
    {
        /// <summary>
        /// Gets instanse of <see cref="FamilyType.Notch"/> assosiated with current <see cref="Notch"/>
        /// </summary>
        public override FamilyType Type => FamilyType.Notch;

        /// <summary>
        /// Notch is the only family that reports down-sampling as not applicable.
        /// </summary>
        public override bool IsDownSamplingApplicable => false;

        public override string ToString()
        {
            return "Notch";
        }
    }
}
