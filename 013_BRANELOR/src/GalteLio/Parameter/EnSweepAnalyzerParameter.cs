/*
 * Sweep measurements, each tagged with a label, a number, a unit string and an integer. Values 0
 * to 8 are direct measures in µV, ms or V/s. Values 9 to 17 are their paired-pulse ratios, in the
 * same order with an empty unit string. PairedPulseX is X + 9: Minimum 0 pairs with
 * PairedPulseMinimum 9, and Slope3070 8 with PairedPulseSlope3070 17.
 */
namespace GalteLio.Parameter
{
    public enum EnSweepAnalyzerParameter
    {
        [ParameterDescription("Minimum", 1d, "µV", 1)]
        Minimum = 0,
        [ParameterDescription("Maximum", 1d, "µV", 1)]
        Maximum = 1,
        [ParameterDescription("Peak-Peak Amplitude", 1d, "µV", 1)]
        PeakPeak = 2,
        [ParameterDescription("T-Min", 1000d, "ms", 1)]
        TimeMinimum = 3,
        [ParameterDescription("T-Max", 1000d, "ms", 1)]
        TimeMaximum = 4,
        [ParameterDescription("Slope", 1e6, "V/s", 1)]
        Slope = 5,
        [ParameterDescription("Slope 10%-90%", 1e6, "V/s", 1)]
        Slope1090 = 6,
        [ParameterDescription("Slope 20%-80%", 1e6, "V/s", 1)]
        Slope2080 = 7,
        [ParameterDescription("Slope 30%-70%", 1e6, "V/s", 1)]
        Slope3070 = 8,
        /// <summary>
        /// From here the ratio labels repeat the direct labels with "Ratio" in front, and every
        /// ratio member carries 1000d.
        /// </summary>
        [ParameterDescription("Ratio Minimum", 1000d, "", 1)]
        PairedPulseMinimum = 9,
        [ParameterDescription("Ratio Maximum", 1000d, "", 1)]
        PairedPulseMaximum = 10,
        [ParameterDescription("Ratio Peak-Peak Amplitude", 1000d, "", 1)]
        PairedPulsePeakPeak = 11,
        [ParameterDescription("Ratio T-Min", 1000d, "", 1)]
        PairedPulseTimeMinimum = 12,
        [ParameterDescription("Ratio T-Max", 1000d, "", 1)]
        PairedPulseTimeMaximum = 13,
        [ParameterDescription("Ratio Slope", 1000d, "", 1)]
        PairedPulseSlope = 14,
        [ParameterDescription("Ratio Slope 10%-90%", 1000d, "", 1)]
        PairedPulseSlope1090 = 15,
        [ParameterDescription("Ratio Slope 20%-80%", 1000d, "", 1)]
        PairedPulseSlope2080 = 16,
        [ParameterDescription("Ratio Slope 30%-70%", 1000d, "", 1)]
        PairedPulseSlope3070 = 17
    }
}
