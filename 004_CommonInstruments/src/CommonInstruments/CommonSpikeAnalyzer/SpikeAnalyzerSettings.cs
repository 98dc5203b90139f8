/*
 * Spike analyzer options that are serialized to and from XML with YAXLib. They cover display
 * settings and chosen parameters for the per-spike and binned views, whether binning is on, the
 * bin length and whether results are exported. New instances start with the interval parameter for
 * per-spike output, the count parameter for bins and a one-second bin.
 */
using BranelorDisplayControls.SpikeAnalyzerOfflineDisplay;
using GalteLio.Parameter;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using CaldaNor;
using System.Collections.Generic;
using YAXLib;

namespace CommonInstruments.CommonSpikeAnalyzer
{
    public class SpikeAnalyzerSettings : InstrumentSettings
    {
        public SpikeAnalyzerDisplaySettings SpikeAnalyzerDisplaySettings { get; set; }
        public SpikeAnalyzerDisplaySettings SpikeAnalyzerBinDisplaySettings { get; set; }
        public List<EnAllSpikeAnalyzerParameter> AnalyzerParameters { get; set; }
        public List<EnAllSpikeAnalyzerParameter> AnalyzerBinParameters { get; set; }

        public bool Bin { get; set; }
        /// <summary>
        /// The bin length is held in nanoseconds, and the algorithm divides it by 1000 to get
        /// microseconds.
        /// </summary>
        public long BinTime { get; set; } // in nanoseconds

        /// <summary>
        /// XML without this element is read as false instead of raising an error.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = false)]
        public bool ExportAnalyzerResults { get; set; }

        public SpikeAnalyzerSettings()
        {
            SpikeAnalyzerDisplaySettings = new SpikeAnalyzerDisplaySettings();
            SpikeAnalyzerBinDisplaySettings = new SpikeAnalyzerDisplaySettings();
            AnalyzerParameters = new List<EnAllSpikeAnalyzerParameter>()
            {
                EnAllSpikeAnalyzerParameter.Isi
            };

            AnalyzerBinParameters = new List<EnAllSpikeAnalyzerParameter>()
            {
                EnAllSpikeAnalyzerParameter.Number
            };

            BinTime = 1000000000; // 1 second
        }

        public override string GetXmlString()
        {
           return new YAXSerializer(typeof(SpikeAnalyzerSettings)).Serialize(this);
        }

        /// <summary>
        /// Deserializes into a new object returned through settings; this instance is not changed.
        /// </summary>
        public ResultTuple FromXmlString(string xmlSettingsNodeString, out SpikeAnalyzerSettings settings)
        {
            return YaxSerialization.FromXmlString<SpikeAnalyzerSettings>(xmlSettingsNodeString, out settings, YAXExceptionHandlingPolicies.ThrowWarningsAndErrors);
        }

    }
}
