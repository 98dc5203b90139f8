/*
 * Reference electrode switch positions; Off is 0, the default for an unset value.
 */
namespace Branelor.DeviceTools
{
  public enum EnMe2100ReferenceElectrodeSwitchPosition
  {
    Off = 0,
    Ref8 = 1,
    Ref16 = 2,
    Ref24 = 3,
    Ref32 = 4
  }
}
