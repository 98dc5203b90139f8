/*
 * Bundles pulse rows, groups, a global repeat flag and a start trigger. Both lists stay null until
 * a caller assigns them.
 */
using System.Collections.Generic;

namespace GalteLio.Parameter
{
    public class StimulusInfo
    {
        public List<DigitalOutPulseLine> DigitalOutPulseLines { get; set; }
        public List<GroupInfo> Groups { get; set; }
        public bool GlobalRepeat { get; set; }
        public EnStartStopTrigger StartTrigger { get; set; }

        public StimulusInfo()
        { }
    }
}
