/*
 * Holds the diagram-node data for one instrument: an optional device ID, the names shown for it,
 * and two connection flags. Each settable property stores its value first and then raises
 * OnChanged, so bound views read the new state. Names fall back in order: user-defined name, then
 * the device's product name, then the display name from the instrument metadata.
 */
using GalteLio;

namespace AnalyzerMain
{
    using System;
    using Branelor.DeviceTools;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Contracts;
    using CommonGui;

    public class InstrumentNodeContent : InstrumentNodeContentBase
    {
        public DeviceID DeviceID { get; private set; }

        /// <summary>
        /// With no DeviceID, the name comes from the metadata tuple's first item; otherwise from
        /// the device's product name.
        /// </summary>
        public string DeviceName => DeviceID == null ? instrumentMetadata.Item1.DisplayName : DeviceID.ProductName;

        public string UserDefinedInstrumentName
        {
            get
            {
                // A null or empty user name falls back to DeviceName, so clearing the setting
                // shows the device name again.
                return string.IsNullOrEmpty(Instrument.Settings.UserDefinedName) ? DeviceName : Instrument.Settings.UserDefinedName;
            }
            set
            {
                Instrument.Settings.UserDefinedName = value;
                OnChanged(nameof(this.UserDefinedInstrumentName)); // OnChanged must be after setting the new value
                // The shortened name is notified too, so both bindings refresh after one rename.
                OnChanged(nameof(this.ShortenedUserDefinedInstrumentName));
            }
        }

        private bool isDacqConnected;
        public bool IsDacqConnected
        {
            get
            {
                return isDacqConnected;
            }
            set
            {
                isDacqConnected = value;
                OnChanged(nameof(IsDacqConnected));
            }
        }

        private bool isHeadstageConnected;
        public bool IsHeadstageConnected
        {
            get
            {
                return isHeadstageConnected;
            }
            set
            {
                isHeadstageConnected = value;
                OnChanged(nameof(IsHeadstageConnected));
            }
        }

        public InstrumentNodeContent() : base()
        { }

        /// <summary>
        /// Passing no deviceId leaves DeviceID null, which makes DeviceName use the metadata
        /// display name.
        /// </summary>
        public InstrumentNodeContent(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentMetadata, DeviceID deviceId = null) : base(instrumentMetadata)
        {
            this.DeviceID = deviceId;
        }

        /// <summary>
        /// Can be used, e.g. to update the deviceId of a NET instrument which becomes available on-the-fly during SW run
        /// </summary>
        public void SetNewDeviceID(DeviceID devID)
        {
            // No OnChanged is raised here, so views bound to DeviceName are not told about the new
            // device.
            this.DeviceID = devID;
        }
    }
}
