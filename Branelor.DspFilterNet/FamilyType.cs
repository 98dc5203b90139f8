namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Family (design method) of a filter.
    /// </summary>
    public enum FamilyType
    {
        Butterworth,
        Bessel,
        ChebyshevI,

        /// <summary>
        /// Name of <see cref="ChebyshevI"/> in the filter family view models.
        /// </summary>
        ChebyshevTypeI = ChebyshevI,
        ChebyshevII,

        /// <summary>
        /// Notch filter at the resonance frequency; the pass type does not apply.
        /// </summary>
        Notch
    }
}
