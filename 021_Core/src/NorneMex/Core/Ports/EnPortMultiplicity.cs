namespace NorneMex.Core.Ports
{
    /// <summary>
    /// How many connections a port allows. Dual is the continuous data in-port for combined
    /// timestamps and segments. m_n and SingleInstance are the explorers' names for Multiple and Single.
    /// </summary>
    public enum EnPortMultiplicity
    {
        Unknown,
        Single,
        Multiple,
        Dual,

        /// <summary>
        /// The aliases share their canonical values, so a switch on Single or Multiple also catches
        /// them. A member added last without a value would get 2 and equal Multiple.
        /// </summary>
        m_n = Multiple,
        SingleInstance = Single
    }
}
