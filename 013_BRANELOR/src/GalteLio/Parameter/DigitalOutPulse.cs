/*
 * Represents one digital-out pulse: an optional level Value, an optional Duration and a UnitFactor
 * multiplier. String wrappers for text entry are excluded from YAXLib serialization. Both the
 * UnitFactor setter and the Duration text setter refuse changes that would make Duration times
 * UnitFactor not a multiple of 20. A refused change silently keeps the old value.
 */
using YAXLib;

namespace GalteLio.Parameter
{
    public class DigitalOutPulse
    {
        private ulong unitFactor;

        public DigitalOutPulse()
        {
            // Duration is still null here, so the check in the setter passes and the default of
            // 1000 is always stored.
            UnitFactor = 1000; // us
        }

        public int? Value { get; set; }
        public ulong? Duration { get; set; }

        public ulong UnitFactor
        {
            get { return unitFactor; }
            set
            {
                // The is a the minimum stimulation duration of 20 us. So the UnitFactor prefix an Duration must be valid.
                if (Duration.HasValue && Duration.Value * value % 20 != 0)
                    return;

                unitFactor = value;
            }
        }

        [YAXDontSerialize]
        public string ValueString
        {
            get => Value?.ToString() ?? string.Empty;
            set
            {
                // Only 0 or 1 is stored. Other non-negative numbers leave Value unchanged, while
                // text that is not a uint, including an empty string, clears it.
                if (uint.TryParse(value, out uint valN))
                {
                    switch (valN)
                    {
                        case 0:
                        case 1:
                            Value = (int)valN;
                            break;
                    }

                }
                else
                {
                    Value = null;
                }
            }
        }

        [YAXDontSerialize]
        public string DurationString
        {
            get => Duration?.ToString() ?? string.Empty;
            set
            {
                if (ulong.TryParse(value, out ulong valN))
                {
                    // Zero is refused, as is any value whose product with the current UnitFactor
                    // is not a multiple of 20. For example, 7 with factor 1000 gives 7000 and is
                    // kept, while 7 with factor 1 is refused. In both refused cases the previous
                    // Duration stays.
                    if (valN == 0 || valN * UnitFactor % 20 != 0)
                    {
                        return;
                    }

                    Duration = valN;
                }
                else
                {
                    Duration = null;
                }
            }
        }
    }
}
