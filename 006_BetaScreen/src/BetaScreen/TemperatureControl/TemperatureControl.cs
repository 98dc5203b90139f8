using Branelor.DeviceTools;
using System.Collections.Generic;
using static BetaScreen.TemperatureControl.MEA2100BetaScreenTemperatureControl;

namespace BetaScreen.TemperatureControl
{
    /// <summary>
    /// Links the settings, the view model and the hardware control: target changes go to the
    /// device, and readings and connection state come back.
    /// </summary>
    public class TemperatureControl
    {
        #region Instances of the main classes
        private readonly MEA2100BetaScreenTemperatureControl mea2100BetaScreenTemperatureControl;
        private readonly PropertyTemperatureControl propertyTemperatureControl;
        private readonly TemperatureControlViewModel temperatureControlViewModel;

        #endregion Instances of the main classes

        #region Public members

        public PropertyTemperatureControl Settings => propertyTemperatureControl;

        public TemperatureControlViewModel ViewModel => temperatureControlViewModel;

        #endregion Public members

        #region Construction of the class with event handler registrations

        public TemperatureControl(PropertyTemperatureControl settingsTemperatureControl)
        {
            propertyTemperatureControl = settingsTemperatureControl;
            Settings.EvtTemperatureChanged += OnPropertyChanged;

            temperatureControlViewModel = new TemperatureControlViewModel(Settings);

            mea2100BetaScreenTemperatureControl = new MEA2100BetaScreenTemperatureControl(Settings.ID);
            mea2100BetaScreenTemperatureControl.EvtTemperature += OnTemperatureEventArgs;
            mea2100BetaScreenTemperatureControl.EvtConnectionState += OnConnectionStateEventArgs;

            // Both flags start false and only change through SetDevice or a connection state
            // event.
            Settings.HardwareWithIntegratedTemperatureControl = false;
            Settings.IsConnected = false;
            ViewModel.HardwareWithIntegratedTemperatureControl = false;
            ViewModel.IsConnected = false;
        }

        public void SetDevice(DeviceID deviceID, int instanceIndex)
        {
            // A null device counts as hardware without integrated temperature control; settings
            // and view model always get the same value.
            Settings.HardwareWithIntegratedTemperatureControl = deviceID?.IsBetaScreenDevice() ?? false;
            ViewModel.HardwareWithIntegratedTemperatureControl = deviceID?.IsBetaScreenDevice() ?? false;

            mea2100BetaScreenTemperatureControl.SetDevice(deviceID, instanceIndex);
        }

        #endregion Construction of the class with event handler registrations

        public Dictionary<string, string> GetFirmwareVersions()
        {
            // A copy is returned, so callers cannot change the firmware info held by the hardware
            // control.
            return new Dictionary<string, string>(mea2100BetaScreenTemperatureControl.FirmwareInfo);
        }

        #region Device connection handling

        public void Disconnect()
        {
            mea2100BetaScreenTemperatureControl.Disconnect();
        }

        #endregion Device connection handling

        #region Event handling

        /// <summary>
        /// If the user wants to enter or change a new target temperature, the value is send to the
        /// hardware control class that is responsible for the update.
        /// </summary>
        /// <param name="e">Profile ID and target temperature in degrees celcius.</param>
        private void OnPropertyChanged(PropertyTemperatureControl.TargetTemperatureChangedEventArgs e)
        {
            mea2100BetaScreenTemperatureControl.SetTargetTemperature(e.Temperature);
        }

        /// <summary>
        /// If the connection state of the hardware module with integrated temperature control changes,
        /// update the settings container and, if required, the view model.
        /// </summary>
        private void OnConnectionStateEventArgs(ConnectionStateEventArgs e)
        {
            Settings.IsConnected = e.IsConnected;
            ViewModel.IsConnected = e.IsConnected;

            // The sequence is cleared on every connection change, so readings from before and
            // after a reconnect never end up in the same plot.
            ViewModel.ClearTemperatureSequence();

            // On every new connection the stored target temperature is sent again, so the device
            // runs with the current setting even if it was changed while disconnected.
            if (e.IsConnected)
                mea2100BetaScreenTemperatureControl.SetTargetTemperature(Settings.TargetTemperature);
        }

        /// <summary>
        /// If new temperature data are available put them in the queue of the view model.
        /// </summary>
        private void OnTemperatureEventArgs(TemperatureEventArgs e)
        {
            ViewModel.AddTemperature(e.TimeStamp, e.ActualTemperature);
        }

        #endregion Event handling
    }
}
