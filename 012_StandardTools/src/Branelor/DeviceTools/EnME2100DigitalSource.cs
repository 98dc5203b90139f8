using System;

namespace Branelor.DeviceTools
{

  /// <summary>
  /// Selects the signal routed to a digital channel of an ME2100. Values are explicit and
  /// contiguous from 0 to 89. Code or settings that store the number would map to a different
  /// source if existing members were renumbered. Members 0 to 36 match the other digital source
  /// enums, but later members do not. A value cannot be converted between these enums by number
  /// alone.
  /// </summary>
  public enum EnME2100DigitalSource
  {
    /// <summary>
    /// auxiliary input channel 0
    /// </summary>
    [Obsolete("Use DigitalIn or DigitalIn1 instead")]
    AuxIn1 = 0,

    /// <summary>
    /// auxiliary input channel 1
    /// </summary>
    [Obsolete("Use DigitalIn or DigitalIn1 instead")]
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
    /// Scu1 has twelve side bands at 37 to 48. Scu1SideBandN equals 36 + N, so Scu1SideBand12 is
    /// 48.
    /// </summary>
    Scu1SideBand1 = 37,

    Scu1SideBand2 = 38,

    Scu1SideBand3 = 39,

    Scu1SideBand4 = 40,

    Scu1SideBand5 = 41,

    Scu1SideBand6 = 42,

    Scu1SideBand7 = 43,

    Scu1SideBand8 = 44,

    Scu1SideBand9 = 45,

    Scu1SideBand10 = 46,

    Scu1SideBand11 = 47,

    Scu1SideBand12 = 48,

    /// <summary>
    /// The twelve Scu1 trigger statuses follow the side bands. Scu1TriggerNStatus equals 48 + N, so
    /// Scu1Trigger1Status is 49 and Scu1Trigger12Status is 60.
    /// </summary>
    Scu1Trigger1Status = 49,

    Scu1Trigger2Status = 50,

    Scu1Trigger3Status = 51,

    Scu1Trigger4Status = 52,

    Scu1Trigger5Status = 53,

    Scu1Trigger6Status = 54,

    Scu1Trigger7Status = 55,

    Scu1Trigger8Status = 56,

    Scu1Trigger9Status = 57,

    Scu1Trigger10Status = 58,

    Scu1Trigger11Status = 59,

    Scu1Trigger12Status = 60,
    /// <summary>
    /// The Scu2 block repeats the Scu1 layout shifted by 24. Scu2SideBandN equals 60 + N and
    /// Scu2TriggerNStatus equals 72 + N, so Scu2Trigger12Status is 84.
    /// </summary>
    Scu2SideBand1 = 61,

    Scu2SideBand2 = 62,

    Scu2SideBand3 = 63,

    Scu2SideBand4 = 64,

    Scu2SideBand5 = 65,

    Scu2SideBand6 = 66,

    Scu2SideBand7 = 67,

    Scu2SideBand8 = 68,

    Scu2SideBand9 = 69,

    Scu2SideBand10 = 70,

    Scu2SideBand11 = 71,

    Scu2SideBand12 = 72,

    Scu2Trigger1Status = 73,

    Scu2Trigger2Status = 74,

    Scu2Trigger3Status = 75,

    Scu2Trigger4Status = 76,

    Scu2Trigger5Status = 77,

    Scu2Trigger6Status = 78,

    Scu2Trigger7Status = 79,

    Scu2Trigger8Status = 80,

    Scu2Trigger9Status = 81,

    Scu2Trigger10Status = 82,

    Scu2Trigger11Status = 83,

    Scu2Trigger12Status = 84,

    /// <summary>
    /// The five trailing members come after the last Scu2 entry. One is 85 here, but 61 in
    /// EnMea2100DigitalSource and 37 in EnTbsiDigitalSource.
    /// </summary>
    One = 85,

    Zero = 86,

    DigitalOutStimulator = 87,

    DigitalData = 88,

    /// <summary>
    /// DeviceRunStatus is the highest value of this enum at 89.
    /// </summary>
    DeviceRunStatus = 89
  }
}
