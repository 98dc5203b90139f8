/*
 * Reference subtraction modes; an unset value defaults to SubtractionOff (0).
 */
namespace Branelor.DeviceTools
{
  public enum EnMe2100ReferenceElectrodeMode
  {
    SubtractionOff = 0,
    SubtractFromAllOther = 1,
    SubtractFromReferenceElectrodeOnly = 2,
    SubtractFromAll = 3
  }
}
