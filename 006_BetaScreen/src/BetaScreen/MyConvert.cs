namespace BetaScreen
{
    /// <summary>
    /// Conversion factors between the units the analysis works in.
    /// </summary>
    public static class MyConvert
    {
        /// <summary>
        /// Seconds to microseconds (time stamps are in microseconds).
        /// </summary>
        public const long ConversionFactorS2Us = 1000000;

        /// <summary>
        /// Volts to microvolts (amplitudes are in microvolts).
        /// </summary>
        public const int ConversionFactorV2MicroV = 1000000;
    }
}
