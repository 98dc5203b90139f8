/*
 * Holds the thresholds for burst detection: four timing limits stored as long values converted
 * from text, and a minimum spike count, written to XML through YaxSerialization. The parameterless
 * constructor leaves every value at zero, and only passing true fills in the defaults.
 */
using System;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public class BurstDetectorSettings : Settings
    {
        public BurstDetectorSettings() : this(false)
        {

        }
        public BurstDetectorSettings(bool initializeParameters)
        {
            if (initializeParameters == false)
                return;

            Version = 1;
            // Each duration string is turned into a long by CaldaNor.Convert.Time, so the four
            // time properties share whatever unit that conversion returns.
            MaxIntervalStart = CaldaNor.Convert.Time("50 ms");
            MaxIntervalEnd = CaldaNor.Convert.Time("50 ms");
            MinIntervalBetween = CaldaNor.Convert.Time("100 ms");
            MinDuration = CaldaNor.Convert.Time("50 ms");
            MinSpikeCount = 4;
        }

        public long MaxIntervalStart { get; set; }
        public long MaxIntervalEnd { get; set; }
        public long MinIntervalBetween { get; set; }
        public long MinDuration { get; set; }
        public int MinSpikeCount { get; set; }

        public override string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
