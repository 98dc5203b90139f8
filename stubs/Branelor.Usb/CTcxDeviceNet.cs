// Stand-in for the USB temperature controller of the Branelor.Usb device library (a vendor library no registry
// serves), written from this project's callers (BetaScreen's MEA2100BetaScreenTemperatureControl). There is no
// USB device here: connecting finds no device, so the temperature control reports that it is not connected.

using System;

namespace Branelor.Usb
{
    /// <summary>
    /// The temperature controller (TCX) of a device with integrated temperature control.
    /// </summary>
    public class CTcxDeviceNet
    {
        /// <summary>
        /// Gets a value indicating whether the device is connected: never, here.
        /// </summary>
        public bool IsConnected()
        {
            return false;
        }

        /// <summary>
        /// Connects to the device of the list entry.
        /// </summary>
        /// <returns>0 on success, otherwise an error code: here always "device not found".</returns>
        public int Connect(CBranelorUsbListEntryNet entry, uint lockMask)
        {
            return CUsbExceptionNet.DeviceNotFound;
        }

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        public void Disconnect()
        {
        }

        /// <summary>
        /// Reads the actual temperature of a channel in 1/100 degrees Celsius.
        /// </summary>
        public int GetValueHires(uint index)
        {
            throw new CUsbExceptionNet(CUsbExceptionNet.DeviceNotFound);
        }

        /// <summary>
        /// Sets the target temperature of a channel in 1/10 degrees Celsius.
        /// </summary>
        public void SetSetpoint(uint index, int setpoint)
        {
            throw new CUsbExceptionNet(CUsbExceptionNet.DeviceNotFound);
        }

        /// <summary>
        /// Switches the temperature control of a channel on or off.
        /// </summary>
        public void SetOnOff(uint index, bool on)
        {
            throw new CUsbExceptionNet(CUsbExceptionNet.DeviceNotFound);
        }

        /// <summary>
        /// Gets the firmware versions of the device components: none without a device.
        /// </summary>
        public CVersionInfoNet GetVersion()
        {
            return null;
        }
    }

    /// <summary>
    /// The firmware versions of the components of a device.
    /// </summary>
    public class CVersionInfoNet
    {
        public uint GetNumEntries()
        {
            return 0;
        }

        public string GetDestinationName(uint index)
        {
            return null;
        }

        public string GetVersionString(uint index)
        {
            return null;
        }
    }

    /// <summary>
    /// An error of the USB device library.
    /// </summary>
    public class CUsbExceptionNet : Exception
    {
        /// <summary>
        /// The error code when no device is found.
        /// </summary>
        public const int DeviceNotFound = 1;

        public CUsbExceptionNet(int errorCode) : base("USB device error " + errorCode)
        {
        }
    }
}
