using Branelor.DeviceList;
using Branelor.DeviceTools;
using Branelor.Usb;
using System;
using System.Collections.Generic;
using System.Threading;

namespace BetaScreen.TemperatureControl
{
    /// <summary>
    /// Handles a device with integrated temperature control. The purpose of this class
    /// is to encapsulate all interactions with the hardware and relieve the view model of this
    /// responsibility.
    /// </summary>
    public class MEA2100BetaScreenTemperatureControl
    {
        #region Public API

        /// <summary>
        /// Event will be raised if the connection state of the hardware with integrated temperature
        /// control changes.
        /// </summary>
        public event Action<ConnectionStateEventArgs> EvtConnectionState;

        /// <summary>
        /// Event will be raised when new current temperature data is available.
        /// </summary>
        public event Action<TemperatureEventArgs> EvtTemperature;

        /// <summary>
        /// The index of the headstage the hardware module with integrated temperature control
        /// belongs to.
        /// </summary>
        public int HeadstageIndex { get; }

        /// <summary>
        /// The device ID.
        /// </summary>
        public DeviceID DeviceID { get; private set; }

        /// <summary>
        /// Indicates to the connection state of the device. If true the device is connected, otherwise
        /// not.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// The dictionary that contains the online version information about different firmware
        /// components implemented on the device.
        /// </summary>
        public Dictionary<string, string> FirmwareInfo { get; }

        #endregion Public API

        #region Setup

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="headstageIndex">The index of the headstage the hardware module with integrated
        /// temperature control belongs to.</param>
        public MEA2100BetaScreenTemperatureControl(int headstageIndex)
        {
            HeadstageIndex = headstageIndex;
            IsConnected = false;
            FirmwareInfo = new Dictionary<string, string>();
            dev = new CTcxDeviceNet();
            var supportedDevices = new SupportedDevices {
                {
                    7718,
                    50503
                }
            };
            deviceList = new Branelor.DeviceList.DeviceList(supportedDevices, BranelorUsbListDeviceEnum.NET);
            deviceList.EvtDeviceArrival += OnEvtDeviceArrival;
            deviceList.EvtDeviceRemoval += OnEvtDeviceRemoval;
            rnd = new Random();
            // Created stopped. Only a successful Connect starts it.
            tmrRead = new Timer(OnTimerRead, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// If the configured device is plugged in during the program execution, a connection to it
        /// is established.
        /// </summary>
        /// <param name="deviceList">List of newly plugged in devices and information if the device is
        /// multi connection.</param>
        private void OnEvtDeviceArrival(List<(DeviceID, bool)> deviceList)
        {
            // Arrivals are ignored while connected or while no device is configured.
            if (IsConnected || DeviceID == null) return;

            foreach (var device in deviceList)
                if (this.AreDeviceIDsEqualForConnection(DeviceID, device.Item1))
                {
                    Connect();
                    return;
                }
        }

        /// <summary>
        /// If the configured device is removed from the system during the program execution, the
        /// connection to it is closed.
        /// </summary>
        /// <param name="deviceID">ID of the removed device.</param>
        private void OnEvtDeviceRemoval(DeviceID deviceID)
        {
            if (this.AreDeviceIDsEqualForConnection(DeviceID, deviceID))
                OnDeviceRemovedFromSystem();
        }

        private bool AreDeviceIDsEqualForConnection(DeviceID a, DeviceID b)
        {
            // Two null IDs count as equal and one null ID does not. VirtualDevice matches when
            // both configs are missing.
            if ((a == null && b != null) || (a != null && b == null)) return false;
            if (a == null && b == null) return true;

            return a.VendorID == b.VendorID
                && a.ProductID == b.ProductID
                && a.SerialNumber == b.SerialNumber
                && a.PropDeviceConfig?.VirtualDevice == b.PropDeviceConfig?.VirtualDevice;
        }

        #endregion Setup

        #region Periodic update of temperature data

        private readonly Random rnd;
        private readonly Timer tmrRead;
        private long time;
        /// <summary>
        /// Added to the timestamp on each tick of the 1000 ms timer. So
        /// TemperatureEventArgs.TimeStamp counts microseconds since the last successful Connect:
        /// the third reading is stamped 2,000,000.
        /// </summary>
        private const int cInterval = 1000 * 1000;    // -> 1 s
        private readonly Branelor.DeviceList.DeviceList deviceList;
        private readonly CTcxDeviceNet dev;

        /// <summary>
        /// Reads the actual current temperature and raises the event EvtTemperature. The values are
        /// written into the view model by an event handler registered on the event.
        /// </summary>
        private void OnTimerRead(object _)
        {
            try
            {
                // Read once into a local, so a concurrent Disconnect that sets DeviceID to null
                // cannot change it during this tick.
                var deviceID = DeviceID;
                if (deviceID != null && dev.IsConnected())
                {
                    // A multi-instance SCU addresses the connector index the ID carries. Otherwise
                    // the headstage index selects the channel.
                    uint index = (uint)(deviceID.IsScuMultiInstance()
                        ? deviceID.GetScuMultiInstanceHeadstageConnectorIndex() : HeadstageIndex);

                    // The raw reading is in hundredths of a degree, so a raw value of 3712 is
                    // reported as 37.12.
                    double actualTemperature = dev.GetValueHires(index) / 100.0;

                    EvtTemperature?.Invoke(new TemperatureEventArgs(HeadstageIndex, time, actualTemperature));
                }
            }
            catch (CUsbExceptionNet) { }

            // The time advances even when no reading was taken or the read threw. Later stamps
            // stay on the 1 s grid, and a missed read leaves a gap.
            time += cInterval;
        }

        #endregion Periodic update of temperature data

        #region Connection handling

        /// <summary>
        /// Connect to the device.
        /// </summary>
        /// <returns>TRUE if the connection was successful, otherwise FALSE.</returns>
        public bool Connect()
        {
            try
            {
                // An existing connection is dropped first. IsConnected stays false unless the new
                // Connect returns 0.
                if (dev.IsConnected()) dev.Disconnect();

                IsConnected = false;

                if (DeviceID?.PropDeviceConfig != null)
                {
                    var cBranelorUsbListEntryNet = Branelor.DeviceList.DeviceList.GetUsbListEntryFromDeviceID(DeviceID);
                    IsConnected = dev.Connect(cBranelorUsbListEntryNet, DeviceID.PropDeviceConfig.LockMaskAuxDevice2) == 0;
                }
            }
            catch (CUsbExceptionNet)
            {
                IsConnected = false;
            }

            // Cleared on every attempt, so the info only ever holds entries from the latest
            // successful connection.
            FirmwareInfo.Clear();
            // Raised on every attempt, including failed ones, so listeners also see false.
            EvtConnectionState?.Invoke(new ConnectionStateEventArgs(HeadstageIndex, IsConnected));

            if (IsConnected)
            {
                // Reset before the timer starts, so the first reading, 1 s after connecting, is
                // stamped 0.
                time = 0;
                tmrRead.Change(1000, 1000);

                uint num = 0;
                // A null version object counts as zero entries. Entries with an empty name or
                // version are skipped, and a repeated name keeps the last version string.
                while (num < (dev.GetVersion()?.GetNumEntries() ?? 0))
                {
                    string destinationName = dev.GetVersion().GetDestinationName(num);
                    string versionString = dev.GetVersion().GetVersionString(num);
                    if (destinationName?.Length > 0 && versionString?.Length > 0)
                    {
                        if (!FirmwareInfo.ContainsKey(destinationName))
                            FirmwareInfo.Add(destinationName, versionString);
                        else
                            FirmwareInfo[destinationName] = versionString;
                    }

                    num++;
                }
            }

            return IsConnected;
        }

        private void OnDeviceRemovedFromSystem()
        {
            // Stopped first so no new reads start on a device being disconnected. A tick already
            // running still ends in the IsConnected check or the caught exception.
            tmrRead.Change(Timeout.Infinite, Timeout.Infinite);

            try
            {
                if (dev.IsConnected()) dev.Disconnect();
            }
            catch (CUsbExceptionNet) { }

            IsConnected = false;
            FirmwareInfo.Clear();

            EvtConnectionState?.Invoke(new ConnectionStateEventArgs(HeadstageIndex, IsConnected));
        }

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (dev.IsConnected())
                {
                    uint index = (uint)(DeviceID.IsScuMultiInstance()
                        ? DeviceID.GetScuMultiInstanceHeadstageConnectorIndex() : HeadstageIndex);

                    // Control is switched off while the link still exists. DeviceID is cleared
                    // only after the removal handling, so later arrivals do not reconnect.
                    dev.SetOnOff(index, false);
                }
            }
            catch (CUsbExceptionNet)
            {
            }

            OnDeviceRemovedFromSystem();
            DeviceID = null;
        }

        #endregion Connection handling

        #region Temperature settings

        /// <summary>
        /// Sets the target temperature. Also enables the temperature control. Sanity checks and clipping
        /// is done by the firmware.
        /// </summary>
        /// <param name="temperature">Target temperature in degrees celcius.</param>
        public void SetTargetTemperature(double temperature)
        {
            try
            {
                if (dev.IsConnected())
                {
                    uint index = (uint)(DeviceID.IsScuMultiInstance()
                        ? DeviceID.GetScuMultiInstanceHeadstageConnectorIndex() : HeadstageIndex);

                    // The setpoint goes to the device in tenths of a degree, rounded half away
                    // from zero: 37.25 becomes 372.5 and is sent as 373, and -0.05 is sent as -1.
                    // The device gets the setpoint before control is switched on.
                    dev.SetSetpoint(index, (int)Math.Round(temperature * 10.0, MidpointRounding.AwayFromZero));
                    dev.SetOnOff(index, true);
                }
            }
            catch (CUsbExceptionNet) { }
        }

        #endregion Temperature settings

        #region Check if available hardware matches state from the settings file

        /// <summary>
        /// This a hardware module with integrated temperature control is defined in the settings file and the adapter
        /// may or may not be plugged in or tranlator exists etc. In the constructor no test is performed. This must be
        /// done explicetly by calling this method right after loading of the settings file. It will simultaniously
        /// initialize the hardware topology of the settings file.
        /// </summary>
        public void SetDevice(DeviceID deviceID, int instanceIndex)
        {
            if (IsConnected)
                Disconnect();

            // Cleared before validation, so a null or non-Beta-Screen ID leaves the control
            // unconfigured. The device list is still built in that case.
            DeviceID = null;

            List<(DeviceID, bool)> deviceList = new List<(DeviceID, bool)>();
            this.deviceList.BuildDeviceList(deviceList, instanceIndex, true, "");

            if (deviceID == null || !deviceID.IsBetaScreenDevice())
                return;

            DeviceID = deviceID;

            // A connection is made only if the device is present now. Otherwise OnEvtDeviceArrival
            // connects when it is plugged in.
            foreach (var device in deviceList)
                if (this.AreDeviceIDsEqualForConnection(DeviceID, device.Item1))
                {
                    Connect();
                    return;
                }
        }

        #endregion Check if available hardware matches state from the settings file

        #region Event arguments

        public class ConnectionStateEventArgs : EventArgs
        {
            public int HeadstageIndex { get; }
            public bool IsConnected { get; }

            public ConnectionStateEventArgs(int headstageIndex, bool isConnected)
            {
                HeadstageIndex = headstageIndex;
                IsConnected = isConnected;
            }
        }

        public class TemperatureEventArgs : EventArgs
        {
            public int HeadstageIndex { get; }
            public long TimeStamp { get; }
            public double ActualTemperature { get; }

            public TemperatureEventArgs(int headstageIndex, long timeStamp, double actualTemperature)
            {
                HeadstageIndex = headstageIndex;
                TimeStamp = timeStamp;
                ActualTemperature = actualTemperature;
            }
        }

        #endregion Event arguments
    }
}
