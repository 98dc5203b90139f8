/*
 * Describes an IMU reported by the device. ImuStatus defaults to None (0) until it is set, and
 * Both (3) equals Gyroscop (1) OR Accelerometer (2).
 */
namespace Branelor.DeviceTools
{
  public enum EnW2100ImuStatusType
  {
    None = 0,
    Gyroscop = 1,
    Accelerometer = 2,
    Both = 3
  }

  public class W2100ImuInfo
  {
    /// <summary>
    /// Fixed at 16 regardless of the other properties.
    /// </summary>
    public int ADCBits
    {
      get
      {
        return 16;
      }
    }


    public string SerialNumber { get; set; }


    public EnW2100ImuStatusType ImuStatus { get; set; }


    public int TimeslotNumber { get; set; }


    public int DesiredSampleRate { get; set; }


    public int CurrentSampleRate { get; set; }


    public int AccelerationRangeInMilliG { get; set; }


    public int GyroscopeRangeInDegreesPerSecond { get; set; }
  }
}
