using Branelor.DspFilterNet;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Factory class for creation instance of <see cref="FilterFamilyTypeVM"/>.
    /// </summary>
    public static class FilterFamilyTypeVmFactory
    {
        /// <summary>
        /// Create <see cref="FilterFamilyTypeVM"/> instance by <see cref="FamilyType"/>
        /// </summary>
        /// <param name="filterType">Filter type</param>
        /// <returns></returns>
        public static FilterFamilyTypeVM GetFilterFamilyTypeVM(FamilyType filterType)
        {
            // A new instance is created on every call. Instances can still be compared with
            // Equals, because equality uses Type.
            switch (filterType)
            {
                case FamilyType.Bessel:
                    return new Bessel();
                case FamilyType.Butterworth:
                    return new Butterworth();
                case FamilyType.ChebyshevTypeI:
                    return new ChebyshevTypeI();
                case FamilyType.Notch:
                    return new Notch();
                default:
                    // Any FamilyType not listed above yields null, so callers must handle a null
                    // result.
                    return null;
            }
        }
    }
}
