/*
 * Holds a filter instrument's persisted settings and maps them to and from XML through YAXLib.
 * These cover layout flags, per-serial-number filter parameters, display and multiwell layout
 * settings, channel states and down-sampling. FromXmlString deserializes the XML and then refills
 * FilterParameters when the XML had none, so a successful load does not leave it null.
 * AdjustFilterParametersToNewSampleFrequency walks the stored parameters and resets any frequency
 * that the Nyquist limit of a new sample rate no longer allows.
 */
using System;
using System.Collections.Generic;
using CaldaNor;
using Branelor.DataStream;
using BranelorDisplayControls;
using LorreNia.BranelorFilterInstrument;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using CyriVan;

using YAXLib;

namespace CommonInstruments.CommonFilterInstrument
{
    public class FilterSettings : InstrumentSettings
    {
        /// <summary>
        /// Optional in the XML: if the element is missing, YAXLib ignores the absence and uses the
        /// stated default instead of reporting an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiLinearLayout { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool IsMultiWellLayout { get; set; }

        /// <summary>
        /// Written as a FilterParameters element with one Filter element per entry; the key becomes
        /// a SerialNumber attribute and the value a FilterParameter child element.
        /// </summary>
        [YAXSerializeAs("FilterParameters")]
        [YAXDictionary(SerializeKeyAs = YAXNodeTypes.Attribute, SerializeValueAs = YAXNodeTypes.Element, EachPairName = "Filter", KeyName = "SerialNumber", ValueName = "FilterParameter")]
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public Dictionary<string, FilterParameter> FilterParameters { get; set; }

        public FilterDisplaySettings FilterDisplaySettings { get; private set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public ChannelStateMap ChannelStateMap { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool DownSamplingEnabled { get; set; }

        /// <summary>
        /// Left out of the XML, so it stays 0 after construction until code assigns it.
        /// </summary>
        [YAXDontSerialize]
        public decimal OutputSampleRate { get; set; }


        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = null)]
        public MultiwellLayoutSettings MultiwellLayoutSettings { get; private set; }

        #region IInstrumentSettings Members
        [YAXDontSerialize]
        public int Count
        {
            // Reports 0 instead of throwing when FilterParameters is null.
            get { return (FilterParameters != null) ? FilterParameters.Count : 0; }
        }

        public FilterSettings()
        {
            this.Version = 2;
            this.FilterDisplaySettings = new FilterDisplaySettings();
            this.InitializeFilterParameters();
            this.MultiwellLayoutSettings = new MultiwellLayoutSettings();
        }

        private void InitializeFilterParameters()
        {
            // Seeds one placeholder entry keyed "DummySerial" with default parameters, so Count is
            // 1 on a fresh instance.
            this.FilterParameters = new Dictionary<string, FilterParameter> { { "DummySerial", new FilterParameter() } };
        }

        public static ResultTuple FromXmlString(string xmlSettingsNodeString, out FilterSettings settings)
        {
            // The caller should read settings only when the result is OK.
            ResultTuple result = YaxSerialization.FromXmlString<FilterSettings>(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowErrorsOnly);

            // A missing FilterParameters element deserializes to its null default, so the
            // placeholder entry is restored here.
            if (result.IsOK() && settings.FilterParameters == null)
                settings.InitializeFilterParameters();

            return result;
        }

        /// <summary>
        /// Nyquist is half the sample frequency. At 1000 Hz it is 500, so a 600 Hz low-pass is set
        /// to maxLowPassFreqency. A band-pass centred at 450 Hz with a 200 Hz bandwidth reaches 550
        /// Hz, so it takes maxFrequencyBand's centre and bandwidth. Entries within the limit are
        /// left unchanged.
        /// </summary>
        public void AdjustFilterParametersToNewSampleFrequency(decimal sampleFrequency, decimal maxLowPassFreqency, decimal maxHighPassFrequency, FilterBandVM maxFrequencyBand)
        {
            decimal nyquistFrequency = sampleFrequency / 2;
            // Throws if FilterParameters is null; a band-pass entry over the limit also needs
            // maxFrequencyBand to be non-null.
            foreach (FilterParameter filterParams in this.FilterParameters.Values)
            {
                if (filterParams.FilterPassType == Branelor.DspFilterNet.FilterType.HighPass && filterParams.Frequency > nyquistFrequency)
                {
                    filterParams.Frequency = maxHighPassFrequency;
                }
                else if (filterParams.FilterPassType == Branelor.DspFilterNet.FilterType.LowPass && filterParams.Frequency > nyquistFrequency)
                {
                    filterParams.Frequency = maxLowPassFreqency;
                }
                else if (filterParams.FilterPassType == Branelor.DspFilterNet.FilterType.BandPass && filterParams.Frequency + filterParams.Bandwidth / 2 > nyquistFrequency)
                {
                    filterParams.Frequency = maxFrequencyBand.CentralFrequency;
                    filterParams.Bandwidth = maxFrequencyBand.Bandwidth;
                }
            }
        }

        public override string GetXmlString()
        {
            // Serializes the whole object, including the placeholder entry if it is still present,
            // but skips members marked YAXDontSerialize.
            return YaxSerialization.ToXmlString(this);
        }
        #endregion
    }
}
