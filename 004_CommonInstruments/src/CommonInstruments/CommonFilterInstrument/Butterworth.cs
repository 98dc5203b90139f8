using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// View model of <see cref="FamilyType.Butterworth"/>
    /// </summary>
    public class Butterworth : FilterFamilyTypeVM
    {
        /// <summary>
        /// Gets instanse of <see cref="FamilyType.Butterworth"/> assosiated with current <see cref="Butterworth"/>
        /// </summary>
        public override FamilyType Type => FamilyType.Butterworth;

        /// <summary>
        /// Down-sampling is applicable here. Notch is the only family that reports false.
        /// </summary>
        public override bool IsDownSamplingApplicable => true;

        public override string ToString()
        {
            return "Butterworth";
        }
    }
}
