using Branelor.DeviceTools;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Defines necessary methods that should be implemented by recording and replaying devices .
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// DeviceID is also what STG and layout event arguments use to name a device.
        /// </summary>
        DeviceID GetDeviceID();
        bool IsConnected();
        void HandleRemove();        
    }
}
