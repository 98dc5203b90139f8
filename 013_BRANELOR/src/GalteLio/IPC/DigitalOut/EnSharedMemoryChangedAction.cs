/*
 * Actions a digital-out shared memory change can carry: selection change or device removal.
 */
namespace GalteLio.IPC.DigitalOut
{
    public enum EnSharedMemoryChangedActionForDigitalOut
    {
        DigitalOutSelectionChanged = 0,
        DeviceRemove = 1
    }
}
