/*
 * Digital-out sources, where the numeric value of each member is the bit it stands for.
 * Stimulator1 to Stimulator18 take 2 to 19, so StimulatorN equals N + 1; for example Stimulator5
 * is 6.
 */
using System;

namespace GalteLio.Parameter
{
    /// <summary>
    /// Represents the Digital-Out Bits (0 stands for no bit is defined)
    /// Bit value is defined by the value of the enumeration 
    /// </summary>
    [Serializable]
    public enum EnDigitalOutInstrument
    {
        /// <summary>
        /// Zero is the value a field of this enum holds before anything is assigned.
        /// </summary>
        Zero                         = 0,
        DigitalOutStimulator         = 1,
        Stimulator1                  = 2,
        Stimulator2                  = 3,
        Stimulator3                  = 4,
        Stimulator4                  = 5,
        Stimulator5                  = 6,
        Stimulator6                  = 7,
        Stimulator7                  = 8,
        Stimulator8                  = 9,
        Stimulator9                  = 10,
        Stimulator10                 = 11,
        Stimulator11                 = 12,
        Stimulator12                 = 13,
        Stimulator13                 = 14,
        Stimulator14                 = 15,
        Stimulator15                 = 16,
        Stimulator16                 = 17,
        Stimulator17                 = 18,
        Stimulator18                 = 19,
        /// <summary>
        /// These three follow straight after Stimulator18 = 19.
        /// </summary>
        ScuStimulatorMultiInstanceMode = 20,
        RtFeedback                   = 21,
        VideoSync                    = 22
    }
}
