/*
 * Presents one SettingsFileInfo for display by exposing its values as bindable properties, mostly
 * one-to-one. On top of those it builds derived text: tooltips, an error message, sample rates in
 * Hz or kHz, selected/total channel counts and a recording type letter. Every getter reads the
 * wrapped info at the moment it is called, so nothing is cached and values follow the info's
 * current state. Only SelectedArrayIndex and MeaLayout can be set, and both write straight into
 * the wrapped info.
 */
using Branelor.DataInterface;
using Branelor.MeaConfigurations;
using System;
using WpfTools.MVVM;

namespace GalteLio.Persistence
{
    public class SettingsFileInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Every other property reads through this instance, so assigning a new info from a
        /// subclass changes all exposed values at once.
        /// </summary>
        public SettingsFileInfo SettingsFileInfo { get; protected set; }

        public string BaseFileName => this.SettingsFileInfo.BaseFileName;

        public string FileName => this.SettingsFileInfo.FileName;

        public string FilenameToolTip
        {
            get
            {
                // The description is added on a second line only when it is non-empty; a null or
                // empty description leaves just the base file name.
                return string.IsNullOrEmpty(this.Description) ? this.BaseFileName : this.BaseFileName + "\n" + this.Description;
            }
        }

        public string FileDirectory => this.SettingsFileInfo.PathToDataFiles;

        public bool HasErrors
        {
            get
            {
                // Undefined also counts as an error, because only Ok is excluded.
                return this.SettingsFileInfo.DataFileErrorType != SettingsFileInfo.EnDataFileErrorType.Ok;
            }
        }
        public string ErrorString
        {
            get
            {
                // The initial value covers Undefined and any enum member not handled in the
                // switch.
                var errorString = "Unknown";
                switch (this.SettingsFileInfo.DataFileErrorType)
                {
                    case SettingsFileInfo.EnDataFileErrorType.Undefined:
                        errorString = "Unknown";
                        break;
                    case SettingsFileInfo.EnDataFileErrorType.Ok:
                        errorString = "OK";
                        break;
                    case SettingsFileInfo.EnDataFileErrorType.NoData:
                        errorString = "No raw data file found";
                        break;
                    case SettingsFileInfo.EnDataFileErrorType.NoRecHeader:
                        errorString = "No recording header found in raw data file";
                        break;
                }
                return errorString;
            }
        }

        public string Description => this.SettingsFileInfo.Description;

        public string MeaName => this.SettingsFileInfo.MeaName;

        public string MeaID => this.SettingsFileInfo.MeaID;

        public bool IsMultiwellLayout => this.SettingsFileInfo.IsMultiwellLayout;

        public bool IsMultiFile => this.SettingsFileInfo.IsMultiFile;

        public string SoftwareVersion => this.SettingsFileInfo.SoftwareVersion;

        public bool HasElectrodeRawData => this.SettingsFileInfo.HasElectrodeRawData;

        public bool HasFilterData => this.SettingsFileInfo.HasFilterData;

        /// <summary>
        /// Reads the same source as HasCrossChannelData, so both names always give the same value.
        /// </summary>
        public bool HasXChannelData => this.SettingsFileInfo.HasCrossChannelData;

        public bool HasCrossChannelData => this.SettingsFileInfo.HasCrossChannelData;

        public bool HasAnalogRawData => this.SettingsFileInfo.HasAnalogRawData;

        public bool HasDigitalRawData => this.SettingsFileInfo.HasDigitalRawData;

        public bool HasTriggerEvents => this.SettingsFileInfo.HasTriggerEvents;

        public bool HasSpikeTimestamps => this.SettingsFileInfo.HasSpikeTimestamps;

        public string SpikeTimestampToolTip => this.SettingsFileInfo.SpikeTimestampToolTip;

        public bool HasSpikeCutouts => this.SettingsFileInfo.HasSpikeCutouts;

        public string SpikeCutoutToolTip => this.SettingsFileInfo.SpikeCutoutToolTip;

        public bool HasSweeps => this.SettingsFileInfo.HasSweeps;

        public string SweepsToolTip => this.SettingsFileInfo.SweepsToolTip;

        public bool HasTriggeredDataStreams => this.SettingsFileInfo.HasTriggeredDataStreams;

        public bool HasQualityData => this.SettingsFileInfo.HasQualityData;

        public string ElectrodeDataSampleRateString
        {
            // A rate of zero yields an empty string, and a rate below 1000 is shown as whole Hz.
            // Otherwise the rate is cast to int before the integer division by 1000, so 2500 shows
            // as "2 kHz", not 2.5.
            get => this.SettingsFileInfo.ElectrodeDataSampleRate == 0 ? string.Empty
                : this.SettingsFileInfo.ElectrodeDataSampleRate < 1000 ? $"{(int)this.SettingsFileInfo.ElectrodeDataSampleRate} Hz" : $"{(int)this.SettingsFileInfo.ElectrodeDataSampleRate / 1000} kHz";
        }

        public string AnalogDataSampleRateString
        {
            // Formats like the electrode rate: empty for 0, whole Hz below 1000, truncated whole
            // kHz above.
            get => this.SettingsFileInfo.AnalogDataSampleRate == 0 ? string.Empty
                : this.SettingsFileInfo.AnalogDataSampleRate < 1000 ? $"{(int)this.SettingsFileInfo.AnalogDataSampleRate} Hz" : $"{(int)this.SettingsFileInfo.AnalogDataSampleRate / 1000} kHz";
        }

        public string DigitalDataSampleRateString
        {
            // Same formatting rule, applied to the digital sample rate.
            get => this.SettingsFileInfo.DigitalDataSampleRate == 0 ? string.Empty
                : this.SettingsFileInfo.DigitalDataSampleRate < 1000 ? $"{(int)this.SettingsFileInfo.DigitalDataSampleRate} Hz" : $"{(int)this.SettingsFileInfo.DigitalDataSampleRate / 1000} kHz";
        }

        public string QualityDataSampleRateString
        {
            // Same formatting rule, applied to the quality data sample rate.
            get => this.SettingsFileInfo.QualityDataSampleRate == 0 ? string.Empty
                : this.SettingsFileInfo.QualityDataSampleRate < 1000 ? $"{(int)this.SettingsFileInfo.QualityDataSampleRate} Hz" : $"{(int)this.SettingsFileInfo.QualityDataSampleRate / 1000} kHz";
        }

        /// <summary>
        /// Shows selected over total; for example, 12 of 60 gives "12/60". It is empty only when
        /// both counts are zero, so 0 selected of 60 still shows "0/60".
        /// </summary>
        public string ElectrodeChannelInfo => (this.SelectedElectrodeChannels == 0 && this.TotalElectrodeChannels == 0)
            ? string.Empty
            : $"{this.SelectedElectrodeChannels}/{this.TotalElectrodeChannels}";

        /// <summary>
        /// Unlike the electrode variant, this returns null rather than an empty string when both
        /// counts are zero; the digital and quality variants below do the same.
        /// </summary>
        public string AnalogChannelInfo => (this.SelectedAnalogChannels == 0 && this.TotalAnalogChannels == 0)
            ? null
            : $"{this.SelectedAnalogChannels}/{this.TotalAnalogChannels}";

        public string DigitalChannelInfo => (this.SelectedDigitalChannels == 0 && this.TotalDigitalChannels == 0)
            ? null
            : $"{this.SelectedDigitalChannels}/{this.TotalDigitalChannels}";

        public string QualityChannelInfo => (this.SelectedQualityChannels == 0 && this.TotalQualityChannels == 0)
            ? null
            : $"{this.SelectedQualityChannels}/{this.TotalQualityChannels}";

        /// <summary>
        /// Any triggered data stream marks the whole recording as triggered ("T"); otherwise it is
        /// shown as continuous ("C").
        /// </summary>
        public string RecordingTypeAbbrevation => this.HasTriggeredDataStreams ? "T" : "C";

        public string RecordingTypeToolTip => this.HasTriggeredDataStreams ? "Triggered Recording" : "Continuous Recording";

        /// <summary>
        /// Falls back to "N/A" when the info carries no device id. Otherwise it combines device
        /// name, serial number, adapter type and the virtual device value.
        /// </summary>
        public string DataSourceToolTip => this.SettingsFileInfo.DeviceID != null
            ? $"{this.SettingsFileInfo.DeviceID.DeviceName} ({this.SettingsFileInfo.DeviceID.SerialNumber}) Adapter: {this.SettingsFileInfo.DeviceID.PropDeviceConfig.GetAdapterTypeString()}, Virtual Device: {this.SettingsFileInfo.DeviceID.GetDeviceConfigVirtualDevice()}"
            : "N/A";

        public string Duration => this.SettingsFileInfo.Duration;

        /// <summary>
        /// Private channel counts used by the channel info strings, so only the formatted text is
        /// exposed.
        /// </summary>
        private int TotalElectrodeChannels => this.SettingsFileInfo.TotalElectrodeChannels;

        private int SelectedElectrodeChannels => this.SettingsFileInfo.SelectedElectrodeChannels;

        private int TotalAnalogChannels => this.SettingsFileInfo.TotalAnalogChannels;

        private int SelectedAnalogChannels => this.SettingsFileInfo.SelectedAnalogChannels;

        private int TotalDigitalChannels => this.SettingsFileInfo.TotalDigitalChannels;

        private int SelectedDigitalChannels => this.SettingsFileInfo.SelectedDigitalChannels;

        private int TotalQualityChannels => this.SettingsFileInfo.TotalQualityChannels;
        private int SelectedQualityChannels => this.SettingsFileInfo.SelectedQualityChannels;

        private int TotalSpikeTimestampChannels => this.SettingsFileInfo.TotalSpikeTimestampChannels;

        private int SelectedSpikeTimestampChannels => this.SettingsFileInfo.SelectedSpikeTimestampChannels;

        private int TotalSpikeCutoutChannels => this.SettingsFileInfo.TotalSpikeCutoutChannels;

        private int SelectedSpikeCutoutChannels => this.SettingsFileInfo.SelectedSpikeCutoutChannels;

        public DateTime Start => this.SettingsFileInfo.TimeRecorderStart;

        public DateTime Stop => this.SettingsFileInfo.TimeRecorderStop;

        public long FileSize => this.SettingsFileInfo.FileSize;

        public string DataSource => this.SettingsFileInfo.DataSource;

        public string SelectedArrayName => this.SettingsFileInfo.SelectedArrayName;

        /// <summary>
        /// Unlike the read-only properties, the setter writes straight into the wrapped info, so
        /// anyone else holding that info sees the change.
        /// </summary>
        public int SelectedArrayIndex
        {
            get => this.SettingsFileInfo.SelectedArrayIndex;
            set => this.SettingsFileInfo.SelectedArrayIndex = value;
        }

        /// <summary>
        /// Also writes through to the wrapped info.
        /// </summary>
        public MeaLayout MeaLayout
        {
            get => this.SettingsFileInfo.MeaLayout;
            set => this.SettingsFileInfo.MeaLayout = value;
        }

        /// <summary>
        /// The info is stored as given; a null info would make every property that reads it throw a
        /// NullReferenceException.
        /// </summary>
        protected SettingsFileInfoViewModel(SettingsFileInfo info)
        {
            this.SettingsFileInfo = info;
        }
    }
}
