using System;

namespace Branelor.DeviceTools
{

  /// <summary>
  /// Selects the signal routed to a digital channel of a TBSI. Unlike the other source enums, it
  /// has no headstage, Scu or stimulator block. AuxIn1 and AuxIn2 are marked obsolete without the
  /// error flag. They still compile with a warning, and 0 and 1 still name them.
  /// </summary>
  public enum EnTbsiDigitalSource
  {
    /// <summary>
    /// auxiliary input channel 0
    /// </summary>
    [Obsolete("Use DigitalIn or DigitalIn1 instead.")]
    AuxIn1 = 0,

    /// <summary>
    /// auxiliary input channel 1
    /// </summary>
    [Obsolete("Use DigitalIn or DigitalIn1 instead.")]
    AuxIn2 = 1,
    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn = 2,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn1 = 3,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn2 = 4,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn3 = 5,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn4 = 6,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn5 = 7,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn6 = 8,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn7 = 9,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn8 = 10,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn9 = 11,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn10 = 12,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn11 = 13,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn12 = 14,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn13 = 15,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn14 = 16,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn15 = 17,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn16 = 18,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn17 = 19,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn18 = 20,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn19 = 21,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn20 = 22,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn21 = 23,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn22 = 24,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn23 = 25,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn24 = 26,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn25 = 27,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn26 = 28,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn27 = 29,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn28 = 30,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn29 = 31,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn30 = 32,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn31 = 33,

    /// <summary>
    /// split of the digital input streams of the MEA1000.
    /// </summary>
    DigitalIn32 = 34,

    /// <summary>
    /// signal generated when a trigger for the MEA1000 was received.
    /// </summary>
    DigitalPulse = 35,

    /// <summary>
    /// signal generated when a trigger for the MEA1000 was received.
    /// </summary>
    Feedback = 36,
    /// <summary>
    /// One follows Feedback directly, so the trailing members take 37 to 41. This is the smallest
    /// range of all the source enums, and the same names carry other numbers in the other enums.
    /// </summary>
    One = 37,

    Zero = 38,

    DigitalOutStimulator = 39,

    DigitalData = 40,

    DeviceRunStatus = 41
  }
}
