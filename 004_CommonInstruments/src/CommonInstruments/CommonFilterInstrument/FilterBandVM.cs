namespace CommonInstruments.CommonFilterInstrument
{
    using System;
    using System.Globalization;

    /// <summary>
    /// The View model for FilterBand.
    /// </summary>
    public class FilterBandVM
    {
        #region Fields

        /// <summary>
        /// Filter band name.
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// Filter band lower cutoff frequency.
        /// </summary>
        public decimal LowerCutoffFrequency { get; }

        /// <summary>
        /// Filter band upper cutoff frequency.
        /// </summary>
        public decimal UpperCutoffFrequency { get; }

        /// <summary>
        /// Filter band central frequency.
        /// </summary>
        public decimal CentralFrequency => (LowerCutoffFrequency + UpperCutoffFrequency) / 2.0m;

        /// <summary>
        /// Filter band bandwidth.
        /// </summary>
        public decimal Bandwidth => UpperCutoffFrequency - LowerCutoffFrequency;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterBandVM"/> class.
        /// </summary>
        /// <param name="name">Band name</param>
        /// <param name="lowerCutoffFrequency">Low cutoff frequency</param>
        /// <param name="upperCutoffFrequency">High cutoff frequency</param>
        public FilterBandVM(string name, decimal lowerCutoffFrequency, decimal upperCutoffFrequency)
        {
            // No check is made that lower <= upper. Swapped values give a negative Bandwidth.
            Name = name;
            LowerCutoffFrequency = lowerCutoffFrequency;
            UpperCutoffFrequency = upperCutoffFrequency;
        }

       /// <summary>
        /// Determines if the filter has the central frequency and bandwidth in a given interval.
        /// </summary>
        /// <param name="centralFrequency">Given central frequency.</param>
        /// <param name="bandwidth">Given bandwidth.</param>
        /// <param name="sensitivity">Given sensitivity.</param>
        /// <returns>true if central frequency and bandwidth are equal with din sensitivity error; false otherwise</returns>
        public bool IsCompatible(decimal centralFrequency, decimal bandwidth, decimal? sensitivity = null)
        {
            // Without a sensitivity the central frequency must match exactly. A negative
            // sensitivity always fails. Example: band 10-30 Hz has central 20 and bandwidth 20, so
            // IsCompatible(21, 20, 1) is true.
            var first = sensitivity.HasValue ? Math.Abs(centralFrequency - this.CentralFrequency) <= sensitivity.Value
                                           : Math.Abs(centralFrequency - this.CentralFrequency) <= 0.0m;
            var second = sensitivity.HasValue ? Math.Abs(bandwidth - this.Bandwidth) <= sensitivity.Value
                                                   : Math.Abs(bandwidth - this.Bandwidth) <= 0.0m;
            // Both the central frequency and the bandwidth must be within tolerance. One match
            // alone is not enough.
            return first && second;
        }

        /// <summary>
        /// Forms a string with information about filter band for all types of filters, excluding notch.
        /// </summary>
        /// <returns>String with filter band name, a span frequency interval of filter and units of measurement</returns>
        public override string ToString()
        {
            // en-US is fixed so the decimal separator is always a dot, whatever the current
            // culture. A new culture object is created on every call.
            var filterCultureInfo = CultureInfo.CreateSpecificCulture("en-US");
            // Example: "Alpha (10.5 - 30 Hz)". Trailing zeros stored in the decimal are kept, so
            // 30.0m prints as "30.0".
            return $"{Name} ({this.LowerCutoffFrequency.ToString(filterCultureInfo)} - " + $"{this.UpperCutoffFrequency.ToString(filterCultureInfo)} Hz)";
        }
    }
}
