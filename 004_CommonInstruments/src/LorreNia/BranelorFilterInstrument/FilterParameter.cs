/*
 * Holds the settings of one filter: family, pass type, order, frequency, bandwidth, resonance
 * frequency and ripple in dB. The default constructor gives a second-order Butterworth low-pass.
 * The copy constructor and SetAllParametersTo both copy the same seven values from a template,
 * either into a new instance or into an existing one.
 */
using Branelor.DspFilterNet;
using CaldaNor;
using YAXLib;

namespace LorreNia.BranelorFilterInstrument
{
    public class FilterParameter
    {
        public FamilyType FilterFamilyType { get; set; }
        public FilterType FilterPassType { get; set; }
        public int Order { get; set; }
        public decimal Frequency { get; set; }

        /// <summary>
        /// If YAXLib reads XML that has no Bandwidth element, it reports a warning instead of
        /// failing the load.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public decimal Bandwidth { get; set; }

        public decimal ResonanceFrequency { get; set; }
        public decimal RippleDb { get; set; }

        /// <summary>
        /// Defaults: Butterworth low-pass, order 2, cutoff 200, bandwidth 10, resonance 50 and
        /// ripple 0.5 dB.
        /// </summary>
        public FilterParameter()
        {
            FilterFamilyType = FamilyType.Butterworth;
            FilterPassType = FilterType.LowPass;
            Order = 2;
            RippleDb = 0.5m;

            Frequency = 200;
            Bandwidth = 10;
            ResonanceFrequency = 50;
        }

        /// <summary>
        /// Reads every property of the template directly, so a null template throws
        /// NullReferenceException.
        /// </summary>
        public FilterParameter(FilterParameter filterParameterTemplate)
        {
            FilterFamilyType = filterParameterTemplate.FilterFamilyType;
            FilterPassType = filterParameterTemplate.FilterPassType;
            Order = filterParameterTemplate.Order;
            RippleDb = filterParameterTemplate.RippleDb;
            Frequency = filterParameterTemplate.Frequency;
            Bandwidth = filterParameterTemplate.Bandwidth;
            ResonanceFrequency = filterParameterTemplate.ResonanceFrequency;
        }

        /// <summary>
        /// Overwrites this instance in place rather than replacing it, so any code that holds a
        /// reference to this object sees the new values.
        /// </summary>
        public void SetAllParametersTo(FilterParameter filterParameterTemplate)
        {
            FilterFamilyType = filterParameterTemplate.FilterFamilyType;
            FilterPassType = filterParameterTemplate.FilterPassType;
            Order = filterParameterTemplate.Order;
            RippleDb = filterParameterTemplate.RippleDb;
            Frequency = filterParameterTemplate.Frequency;
            Bandwidth = filterParameterTemplate.Bandwidth;
            ResonanceFrequency = filterParameterTemplate.ResonanceFrequency;
        }

        public string GetXmlString()
        {
            return string.Empty;
        }

        public ResultTuple LoadFromXmlString(string xmlSettingsNodeString)
        {
            return ResultTuple.CreateOkTuple();
        }
    }
}
