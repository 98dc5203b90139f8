/*
 * Holds sample rate, ADC zero offset, unit conversion factor and unit name for sampled data, with
 * a Copy that duplicates all four.
 */
namespace NorneMex.Core.Streams
{
    public class SampledDataSettings
    {
        public decimal SampleRate { get; set; }

        public int ADCZero { get; set; }

        public long UnitConversionFactor { get; set; }

        public string SIUnit { get; set; }

        /// <summary>
        /// UnitConversionFactor stays 0 and SIUnit null until set.
        /// </summary>
        public SampledDataSettings()
        {
            SampleRate = 25000;
            ADCZero = 0;
        }

        public SampledDataSettings(decimal sampleRate, int adcZero, long nanoVPerAD, string unit)
        {
            SampleRate = sampleRate;
            ADCZero = adcZero;
            UnitConversionFactor = nanoVPerAD;
            SIUnit = unit;
        }

        /// <summary>
        /// All members are value types or a string, so a memberwise clone shares nothing that can
        /// be changed in place.
        /// </summary>
        public SampledDataSettings Copy()
        {
            // shallow copy
            return (SampledDataSettings)this.MemberwiseClone();
        }

        /// <summary>
        /// fast exponentiation
        /// </summary>
        /// <param name="baseValue">The base.</param>
        /// <param name="exponent">The exponent.</param>
        /// <returns>baseValue raised to the power of exponent.</returns>
        private long IntegerPower(int baseValue, uint exponent)
        {
            // Square-and-multiply: base 3, exponent 5 (binary 101) sets result 3, squares base to
            // 9 then 81, and ends with 3 * 81 = 243.
            long result = 1;
            while (exponent != 0)
            {
                if ((exponent & 1) == 1)
                    result *= baseValue;
                baseValue *= baseValue;
                exponent >>= 1;
            }

            return result;
        }
    }
}
