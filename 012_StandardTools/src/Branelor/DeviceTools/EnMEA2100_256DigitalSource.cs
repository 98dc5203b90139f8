using System;

namespace Branelor.DeviceTools
{
  /// <summary>
  /// Selects the signal routed to a digital channel of an MEA2100-256. Each headstage has eighteen
  /// side bands and eighteen trigger statuses, so every member after 36 is shifted compared with
  /// EnMea2100DigitalSource. For example, HS2SideBand1 is 73 here but 49 there. Numbers stored for
  /// one enum must not be read as the other.
  /// </summary>
  public enum EnMea2100_256_DigitalSource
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
    /// HS1SideBandN equals 36 + N for N from 1 to 18, which gives 37 to 54.
    /// </summary>
    HS1SideBand1 = 37,

    HS1SideBand2 = 38,

    HS1SideBand3 = 39,

    HS1SideBand4 = 40,

    HS1SideBand5 = 41,

    HS1SideBand6 = 42,

    HS1SideBand7 = 43,

    HS1SideBand8 = 44,

    HS1SideBand9 = 45,

    HS1SideBand10 = 46,

    HS1SideBand11 = 47,

    HS1SideBand12 = 48,

    HS1SideBand13 = 49,

    HS1SideBand14 = 50,

    HS1SideBand15 = 51,

    HS1SideBand16 = 52,

    HS1SideBand17 = 53,

    HS1SideBand18 = 54,

    /// <summary>
    /// HS1TriggerNStatus equals 54 + N, which gives 55 to 72.
    /// </summary>
    HS1Trigger1Status = 55,

    HS1Trigger2Status = 56,

    HS1Trigger3Status = 57,

    HS1Trigger4Status = 58,

    HS1Trigger5Status = 59,

    HS1Trigger6Status = 60,

    HS1Trigger7Status = 61,

    HS1Trigger8Status = 62,

    HS1Trigger9Status = 63,

    HS1Trigger10Status = 64,

    HS1Trigger11Status = 65,

    HS1Trigger12Status = 66,

    HS1Trigger13Status = 67,

    HS1Trigger14Status = 68,

    HS1Trigger15Status = 69,

    HS1Trigger16Status = 70,

    HS1Trigger17Status = 71,

    HS1Trigger18Status = 72,
    /// <summary>
    /// HS2 repeats the HS1 layout shifted by 36. HS2SideBandN equals 72 + N and HS2TriggerNStatus
    /// equals 90 + N, so HS2Trigger18Status is 108.
    /// </summary>
    HS2SideBand1 = 73,

    HS2SideBand2 = 74,

    HS2SideBand3 = 75,

    HS2SideBand4 = 76,

    HS2SideBand5 = 77,

    HS2SideBand6 = 78,

    HS2SideBand7 = 79,

    HS2SideBand8 = 80,

    HS2SideBand9 = 81,

    HS2SideBand10 = 82,

    HS2SideBand11 = 83,

    HS2SideBand12 = 84,

    HS2SideBand13 = 85,

    HS2SideBand14 = 86,

    HS2SideBand15 = 87,

    HS2SideBand16 = 88,

    HS2SideBand17 = 89,

    HS2SideBand18 = 90,

    HS2Trigger1Status = 91,

    HS2Trigger2Status = 92,

    HS2Trigger3Status = 93,

    HS2Trigger4Status = 94,

    HS2Trigger5Status = 95,

    HS2Trigger6Status = 96,

    HS2Trigger7Status = 97,

    HS2Trigger8Status = 98,

    HS2Trigger9Status = 99,

    HS2Trigger10Status = 100,

    HS2Trigger11Status = 101,

    HS2Trigger12Status = 102,

    HS2Trigger13Status = 103,

    HS2Trigger14Status = 104,

    HS2Trigger15Status = 105,

    HS2Trigger16Status = 106,

    HS2Trigger17Status = 107,

    HS2Trigger18Status = 108,

    /// <summary>
    /// The trailing members follow directly after 108. DeviceRunStatus is the highest value at 113.
    /// </summary>
    One = 109,

    Zero = 110,

    DigitalOutStimulator = 111,

    DigitalData = 112,

    DeviceRunStatus = 113
  }
}
