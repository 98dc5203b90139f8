// Stand-in for the device list of the Branelor USB device library (a vendor library no registry
// serves), written from this project's callers (006_BetaScreen): it lists the connected devices of
// the supported types and reports devices plugged in and removed. There is no USB device here, so the
// list finds no devices and raises neither event.

using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using Branelor.Usb;

namespace Branelor.DeviceList
{
    /// <summary>
    /// List of the connected USB devices of the supported types.
    /// </summary>
    public class DeviceList
    {
        /// <summary>
        /// Raised with the devices plugged in, each with whether it is a multi connection device.
        /// </summary>
        public event Action<List<(DeviceID, bool)>> EvtDeviceArrival;

        /// <summary>
        /// Raised with the ID of a device removed from the system.
        /// </summary>
        public event Action<DeviceID> EvtDeviceRemoval;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="supportedDevices">vendor and product IDs of the devices to list</param>
        /// <param name="deviceEnum">kind of device list</param>
        public DeviceList(SupportedDevices supportedDevices, BranelorUsbListDeviceEnum deviceEnum)
        {
        }

        /// <summary>
        /// Adds the connected devices of the supported types to the given list; here there are none.
        /// </summary>
        public void BuildDeviceList(List<(DeviceID, bool)> deviceList, int instanceIndex, bool withVirtualDevices, string serialNumber)
        {
        }

        /// <summary>
        /// Returns the USB list entry of the device with the given ID, or null if the device is not connected;
        /// here no device is connected.
        /// </summary>
        public static CBranelorUsbListEntryNet GetUsbListEntryFromDeviceID(DeviceID deviceID)
        {
            return null;
        }
    }
}
