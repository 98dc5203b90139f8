/*
 * Ways a start or stop can be triggered: manually, by data acquisition, by one of sixteen digital
 * inputs, or by realtime feedback. Each member carries two description strings. DigInN has the
 * value N + 1 and maps to input bit N - 1. For example, DigIn3 is 4 and its second description
 * names bit 2. The first string reads "Digital In N" for the first four inputs and "Digital In Bit
 * N-1" from DigIn5 on.
 */
namespace GalteLio.Parameter
{
    /// <summary>
    /// Defines the possible start stop trigger
    /// </summary>
    public enum EnStartStopTrigger
    {
        /// <summary>
        /// Manual is 0 and therefore the default of an unassigned field.
        /// </summary>
        [ExtraDescription("Manual", "Manual")]
        Manual = 0,
        [ExtraDescription("Dacq", "Dacq")]
        Dacq = 1,
        [ExtraDescription("Digital In 1", "Digital In Bit 0")]
        DigIn1 = 2,
        [ExtraDescription("Digital In 2", "Digital In Bit 1")]
        DigIn2 = 3,
        [ExtraDescription("Digital In 3", "Digital In Bit 2")]
        DigIn3 = 4,
        [ExtraDescription("Digital In 4", "Digital In Bit 3")]
        DigIn4 = 5,
        [ExtraDescription("Digital In Bit 4", "Digital In Bit 4")]
        DigIn5 = 6,
        [ExtraDescription("Digital In Bit 5", "Digital In Bit 5")]
        DigIn6 = 7,
        [ExtraDescription("Digital In Bit 6", "Digital In Bit 6")]
        DigIn7 = 8,
        [ExtraDescription("Digital In Bit 7", "Digital In Bit 7")]
        DigIn8 = 9,
        [ExtraDescription("Digital In Bit 8", "Digital In Bit 8")]
        DigIn9 = 10,
        [ExtraDescription("Digital In Bit 9", "Digital In Bit 9")]
        DigIn10 = 11,
        [ExtraDescription("Digital In Bit 10", "Digital In Bit 10")]
        DigIn11 = 12,
        [ExtraDescription("Digital In Bit 11", "Digital In Bit 11")]
        DigIn12 = 13,
        [ExtraDescription("Digital In Bit 12", "Digital In Bit 12")]
        DigIn13 = 14,
        [ExtraDescription("Digital In Bit 13", "Digital In Bit 13")]
        DigIn14 = 15,
        [ExtraDescription("Digital In Bit 14", "Digital In Bit 14")]
        DigIn15 = 16,
        [ExtraDescription("Digital In Bit 15", "Digital In Bit 15")]
        DigIn16 = 17,
        /// <summary>
        /// Value 18 follows DigIn16 = 17.
        /// </summary>
        [ExtraDescription("Realtime Feedback", "Realtime Feedback")]
        RealtimeFeedback = 18
    }

}
