/*
 * Plain settable description of a stimulator. StimulationType reads Unknown (0) until it is set,
 * which is separate from None (3).
 */
namespace Branelor.DeviceTools
{
  public enum EnW2100StimulationType
  {
    Unknown = 0,
    Opto = 1,
    Neuro = 2,
    None = 3
  }

  public class W2100StgInfo
  {
    public string SerialNumber { get; set; }

    public EnW2100StimulationType StimulationType { get; set; }

    public int TimeslotNumber { get; set; }


    public int ConsecutiveHeadstageIndex { get; set; }


    public int CurrentRangeInNanoAmp { get; set; }


    public int CurrentResolutionInNanoAmp { get; set; }


    public int VoltageRangeInMicroVolt { get; set; }


    public int VoltageResolutionInMicroVolt { get; set; }


    public int TimeResolutionInNanoSeconds { get; set; }


    /// <summary>
    /// Unlike the properties above, the Dac values carry no unit in their names.
    /// </summary>
    public int DacVoltageRange { get; set; }


    public int DacVoltageResolution { get; set; }


    public int DacCurrentRange { get; set; }


    public int DacCurrentResolution { get; set; }


    public int DacBits { get; set; }
  }
}
