/*
 * One row of digital-out pulses with an optional repeat count. Every new row starts with three
 * default pulses, and RowRepeatString turns text input into RowRepeat.
 */
using System.Collections.Generic;
using YAXLib;

namespace GalteLio.Parameter
{
    public class DigitalOutPulseLine
    {
        public DigitalOutPulseLine()
        {
            DigitalOutPulses = new List<DigitalOutPulse>{
                new DigitalOutPulse(),
                new DigitalOutPulse(),
                new DigitalOutPulse()
            };
        }

        public List<DigitalOutPulse> DigitalOutPulses { get; set; }

        public int? RowRepeat { get; set; }

        [YAXDontSerialize]
        public string RowRepeatString
        {
            get => RowRepeat?.ToString() ?? string.Empty;
            set
            {
                if (uint.TryParse(value, out uint valN))
                {
                    // A uint can reach 4294967295, so values above int.MaxValue clear RowRepeat
                    // instead of overflowing the cast. Unparsable text such as "-1" or "" clears
                    // it as well.
                    if (valN <= int.MaxValue)
                    {
                        RowRepeat = (int)valN;
                    }
                    else
                    {
                        RowRepeat = null;
                    }
                }
                else
                {
                    RowRepeat = null;
                }
            }
        }
    }
}
