/*
 * Kinds of change that can be recorded in shared memory, with zero meaning nothing needs handling.
 * SampleRateChange and the three changes after it match the four Handle…OnOtherInstances methods
 * of IHardwareDataAcquisition.
 */
namespace GalteLio.IPC
{
    public enum EnSharedMemoryChangedAction
    {
        NoActionRequired                        = 0,
        DeviceAdd                               = 1,
        DeviceRemove                            = 2,
        SampleRateChange                        = 3,
        DataAcquisitionRunningChange            = 4,
        W2100HeadstageSelectedChange            = 5,
        W2100AudioSettingsChange                = 6
    }
}
