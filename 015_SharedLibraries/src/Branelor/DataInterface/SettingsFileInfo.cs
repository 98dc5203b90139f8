using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MeaConfig = Branelor.MeaConfigurations;
using DeviceTools = Branelor.DeviceTools;
using Tools = CaldaNor;
using NorneMex.Core.Instruments.TriggerHandling;
using NorneMex.Core.Streams;

namespace Branelor.DataInterface
{
    /// <summary>
    /// Entry of a SettingsFileInfo list.
    /// </summary>
    public class SettingsFileInfo
    {
        private int selectedArrayIndex;

        /// <summary>
        /// Used settings file extension.
        /// </summary>
        protected string SettingsExtension;

        /// <summary>
        /// Used raw data file extension.
        /// </summary>
        protected string RawDataExtension;

        /// <summary>
        /// Constructs the info.
        /// </summary>
        /// <param name="settingsFileExtension"> the settings file extension </param>
        /// <param name="rawDataFileExtension"> the raw data file extension </param>
        public SettingsFileInfo(string settingsFileExtension, string rawDataFileExtension)
        {
            SettingsExtension = settingsFileExtension;
            RawDataExtension = rawDataFileExtension;

            // ArrayNames starts empty so callers can add to it at once. StreamIDs, MeaLayout and
            // the string properties are not set here and stay null until assigned.
            ArrayNames = new List<string>();

            // The enum default is Unknown (0), so without this line a new info would report
            // Unknown instead of NoError.
            DataFileErrorType = EnDataFileErrorType.NoError;
        }

        /// <summary>
        /// Type representing the different possible error types.
        /// </summary>
        public enum EnDataFileErrorType
        {
            /// <summary>
            /// Unknown.
            /// </summary>
            Unknown = 0,

            /// <summary>
            /// No error.
            /// </summary>
            NoError,

            /// <summary>
            /// No raw data file.
            /// </summary>
            NoRawDataFile,

            /// <summary>
            /// No recording header.
            /// </summary>
            NoRecordingHeader,

            /// <summary>
            /// Unknown (the name the file lists of GalteLio use).
            /// </summary>
            Undefined = Unknown,

            /// <summary>
            /// No error (the name the file lists of GalteLio use).
            /// </summary>
            Ok = NoError,

            /// <summary>
            /// No raw data file (the name the file lists of GalteLio use).
            /// </summary>
            NoData = NoRawDataFile,

            /// <summary>
            /// No recording header (the name the file lists of GalteLio use).
            /// </summary>
            NoRecHeader = NoRecordingHeader
        }

        /// <summary>
        /// Base file name (day_&lt;experiment id&gt;_&lt;recordingNumber&gt;).
        /// </summary>
        public string BaseFileName { get; set; }

        /// <summary>
        /// Gets path to the data files.
        /// </summary>
        public string PathToDataFiles { get; set; }

        /// <summary>
        /// Gets or sets file name of the recording.<br/>
        /// In case of MultiFile, FileName does not include the _fileNumber part.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets the file extension of the used raw data file.
        /// </summary>
        public string FileExtensionRawData { get { return RawDataExtension; } }

        /// <summary>
        /// Guid of recording.<br/> 
        /// This Guid must match between all files of a recording.
        /// </summary>
        public Guid FileGuid { get; set; }

        /// <summary>
        /// Host date/time of start of recording. 
        /// </summary>
        public DateTime FileDate { get; set; }

        /// <summary>
        /// Host culture name.
        /// </summary>
        public string CultureName { get; set; }

        /// <summary>
        /// Ansiedata description.<br/> 
        /// Maximum of 255 ansi characters.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Name of the selected (first) MEA in case of array recording, e.g. A1.
        /// </summary>
        public string MeaName { get; set; }

        /// <summary>
        /// MEA identification.
        /// </summary>
        public string MeaID { get; set; }

        /// <summary>
        /// Recording with a multiwell layout.
        /// </summary>
        public bool IsMultiwellLayout { get; set; }

        /// <summary>
        /// Multiple raw data file recording (no group triggering).
        /// </summary>
        public bool IsMultiFile { get; set; }

        /// <summary>
        /// Software version of recording.
        /// </summary>
        public string SoftwareVersion { get; set; }

        //// Stream infos

        /// <summary>
        /// Electrode raw data stream is part of recording.
        /// </summary>
        public bool HasElectrodeRawData { get; set; }

        /// <summary>
        /// Electrode raw data stream selected by user.
        /// </summary>
        public bool IsElectrodeRawDataSelected { get; set; }

        /// <summary>
        /// Analog raw data stream is part of recording.
        /// </summary>
        public bool HasAnalogRawData { get; set; }

        /// <summary>
        /// Analog raw data stream selected by user.
        /// </summary>
        public bool IsAnalogRawDataSelected { get; set; }

        /// <summary>
        /// Gyroscope raw data stream is part of recording.
        /// </summary>
        public bool HasGyroscopeData { get; set; }

        /// <summary>
        /// Gyroscope raw data stream selected by user.
        /// </summary>
        public bool IsGyroscopeDataSelected { get; set; }

        /// <summary>
        /// Acceleration raw data stream is part of recording.
        /// </summary>
        public bool HasAccelerationData { get; set; }

        /// <summary>
        /// Acceleration raw data stream selected by user.
        /// </summary>
        public bool IsAccelerationDataSelected { get; set; }

        /// <summary>
        /// OptoStim raw data stream is part of recording.
        /// </summary>
        public bool HasOptoStimData { get; set; }

        /// <summary>
        /// OptoStim raw data stream selected by user.
        /// </summary>
        public bool IsOptoStimDataSelected { get; set; }

        /// <summary>
        /// Digital raw data stream is part of recording.
        /// </summary>
        public bool HasDigitalRawData { get; set; }

        /// <summary>
        /// Quality data (estream.dstx) is part of recording.
        /// </summary>
        public bool HasQualityData { get; set; }

        /// <summary>
        /// Tbsi quality data (estream.dstx) is part of recording.
        /// </summary>
        public bool HasTbsiQualityData { get; set; }

        /// <summary>
        /// Digital raw data stream selected by user.
        /// </summary>
        public bool IsDigitalRawDataSelected { get; set; }

        /// <summary>
        /// Quality data selected by user.
        /// </summary>
        public bool IsQualityDataSelected { get; set; }

        /// <summary>
        /// Tbsi quality data selected by user.
        /// </summary>
        public bool IsTbsiQualityDataSelected { get; set; }

        /// <summary>
        /// Trigger events are stored in recording.
        /// </summary>
        public bool HasTriggerEvents { get; set; }

        /// <summary>
        /// Trigger events selected by user.
        /// </summary>
        public bool IsTriggerEventsSelected { get; set; }

        /// <summary>
        /// Spike emg timestamps are stored in recording.
        /// </summary>
        public bool HasSpikeTimestamps { get; set; }

        /// <summary>
        /// Spike emg timestamps selected by user.
        /// </summary>
        public bool IsSpikeTimestampsSelected { get; set; }

        /// <summary>
        /// Tooltip for Spike emg timestamps.
        /// </summary>
        public string SpikeTimestampToolTip { get; set; }

        /// <summary>
        /// Spike emg cutouts are stored in recording.
        /// </summary>
        public bool HasSpikeCutouts { get; set; }

        /// <summary>
        /// Spike emg cutouts selected by user.
        /// </summary>
        public bool IsSpikeCutoutsSelected { get; set; }

        /// <summary>
        /// Tooltip for Spike emg cutouts.
        /// </summary>
        public string SpikeCutoutToolTip { get; set; }

        /// <summary>
        /// Sweeps are stored in recording.
        /// </summary>
        public bool HasSweeps { get; set; }

        /// <summary>
        /// Sweeps are selected by user.
        /// </summary>
        public bool IsSweepsSelected { get; set; }

        /// <summary>
        /// Tooltip for Sweeps.
        /// </summary>
        public string SweepsToolTip { get; set; }

        /// <summary>
        /// Filter data are stored in recording.
        /// </summary>
        public bool HasFilterData { get; set; }

        /// <summary>
        /// Cross channel data are stored in recording.
        /// </summary>
        public bool HasCrossChannelData { get; set; }

        /// <summary>
        /// Filter data selected by user.
        /// </summary>
        public bool IsFilterDataSelected { get; set; }

        /// <summary>
        /// Tooltip for Filter.
        /// </summary>
        public string FilterToolTip { get; set; }

        /// <summary>
        /// Cross channel data selected by user.
        /// </summary>
        public bool IsCrossChannelDataSelected { get; set; }

        /// <summary>
        /// Tooltip for TriggerEvents.
        /// </summary>
        public string TriggerEventToolTip { get; set; }

        /// <summary>
        /// List with all StreamIDs contained in the FileInfo
        /// </summary>
        public List<StreamID> StreamIDs { get; set; }

        /// <summary>
        /// Triggered streams are contained in the FileInfo
        /// </summary>
        public bool HasTriggeredDataStreams { get; set; }

        /// <summary>
        /// Sample rate of electrode stream.
        /// </summary>
        public decimal ElectrodeDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of analog stream.
        /// </summary>
        public decimal AnalogDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of gyroscope stream.
        /// </summary>
        public decimal GyroscopeDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of acceleration stream.
        /// </summary>
        public decimal AccelerationDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of OptoStim stream.
        /// </summary>
        public decimal OptoStimDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of n digital stream.
        /// </summary>
        public decimal DigitalDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of quality stream.
        /// </summary>
        public decimal QualityDataSampleRate { get; set; }

        /// <summary>
        /// Sample rate of Tbsi quality stream.
        /// </summary>
        public decimal TbsiQualityDataSampleRate { get; set; }

        /// <summary>
        /// Total number of electrode channels contained in complete recording.
        /// </summary>
        public int TotalElectrodeChannels { get; set; }

        /// <summary>
        /// Number of selected electrode channels.<br/>
        /// Note that not all channels might have been converted by the reconverter dependent on selection of arrays.
        /// The number of channels in the resulting hdf5 file is always equal or smaller than this count.
        /// </summary>
        public int SelectedElectrodeChannels { get; set; }

        /// <summary>
        /// Total number of analog channels contained in complete recording.
        /// </summary>
        public int TotalAnalogChannels { get; set; }

        /// <summary>
        /// Number of selected Analog channels.
        /// </summary>
        public int SelectedAnalogChannels { get; set; }

        /// <summary>
        /// Total number of gyroscope channels contained in complete recording.
        /// </summary>
        public int TotalGyroscopeChannels { get; set; }

        /// <summary>
        /// Number of selected gyroscope channels.
        /// </summary>
        public int SelectedGyroscopeChannels { get; set; }

        /// <summary>
        /// Total number of acceleration channels contained in complete recording.
        /// </summary>
        public int TotalAccelerationChannels { get; set; }

        /// <summary>
        /// Number of selected acceleration channels.
        /// </summary>
        public int SelectedAccelerationChannels { get; set; }

        /// <summary>
        /// Total number of OptoStim channels contained in complete recording.
        /// </summary>
        public int TotalOptoStimChannels { get; set; }

        /// <summary>
        /// Number of selected OptoStim channels.
        /// </summary>
        public int SelectedOptoStimChannels { get; set; }

        /// <summary>
        /// Total number of digital channels contained in complete recording.
        /// </summary>
        public int TotalDigitalChannels { get; set; }

        /// <summary>
        /// Number of selected digital channels.
        /// </summary>
        public int SelectedDigitalChannels { get; set; }

        /// <summary>
        /// Total number of Spike emg timestamps channels contained in complete recording.
        /// </summary>
        public int TotalSpikeTimestampChannels { get; set; }

        /// <summary>
        /// Number of selected Spike emg timestamps channels
        /// </summary>
        public int SelectedSpikeTimestampChannels { get; set; }

        /// <summary>
        /// Total number of Spike emg cutout channels contained in complete recording.
        /// </summary>
        public int TotalSpikeCutoutChannels { get; set; }

        /// <summary>
        /// Number of selected Spike emg cutout channels
        /// </summary>
        public int SelectedSpikeCutoutChannels { get; set; }

        /// <summary>
        /// Total number of QualityStreams contained in complete recording.
        /// </summary>
        public int TotalQualityChannels { get; set; }

        /// <summary>
        /// Total number of Tbsi QualityStreams contained in complete recording.
        /// </summary>
        public int TotalTbsiQualityChannels { get; set; }

        /// <summary>
        /// Number of selected quality stream channels
        /// </summary>
        public int SelectedQualityChannels { get; set; }

        /// <summary>
        /// Number of selected Tbsi quality stream channels
        /// </summary>
        public int SelectedTbsiQualityChannels { get; set; }

        /// <summary>
        /// Start time of the recording from the recording host PC's system clock.
        /// </summary>
        public DateTime TimeRecorderStart { get; set; }

        /// <summary>
        /// Stop time of the recording from the recording host PC's system clock. 
        /// </summary>
        public DateTime TimeRecorderStop { get; set; }

        /// <summary>
        /// First recorded data (analog/digital/event) from the recording host PC's system clock.
        /// </summary>
        public DateTime TimeFirstRecordedData { get; set; }

        /// <summary>
        /// Enumerated value of type trigger types, e.g. Threshold, Edge.
        /// </summary>
        public EnTriggerType StartTriggerType { get; set; }

        /// <summary>
        /// Enumerated value of type trigger types, e.g. Threshold, Edge.
        /// </summary>
        public EnTriggerType StopTriggerType { get; set; }

        /// <summary>
        /// Start trigger guid.
        /// </summary>
        public Guid StartTriggerStreamGuid { get; set; }

        /// <summary>
        /// Stop trigger guid.
        /// </summary>
        public Guid StopTriggerStreamGuid { get; set; }

        /// <summary>
        /// Size of the raw data file in bytes.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// String of the raw data file showing the correct size.
        /// </summary>
        public string FileSizeString
        {
            get
            {
                // Zero and negative sizes also fall into this branch and print as bytes.
                if (FileSize < 1024)
                {
                    return string.Format("{0} Byte", FileSize);
                }

                if (FileSize < (1024 * 1024))
                {
                    // Integer division truncates: 1536 bytes shows "1 kB" and 1,048,575 shows
                    // "1023 kB".
                    return string.Format("{0} kB", FileSize / 1024);
                }

                // There is no larger unit, so 5 GiB shows "5120 MB". The int product 1024 * 1024
                // is widened to long before the division, so nothing overflows.
                return string.Format("{0} MB", FileSize / (1024 * 1024));
            }
        }

        /// <summary>
        /// Gets or sets data file error.
        /// </summary>
        public EnDataFileErrorType DataFileErrorType { get; set; }

        /// <summary>
        /// Data file DataSource
        /// </summary>
        public string DataSource { get; set; }

        /// <summary>
        /// List with the array names which are stored in FileInfo
        /// </summary>
        public List<string> ArrayNames { get; set; }

        /// <summary>
        /// Gets the name of the current selected MEA in case of array recording, e.g. A1.
        /// </summary>
        public string SelectedArrayName
        {
            get
            {
                // The object cast forces a reference null check and bypasses any == overload on
                // MeaLayout. Without a layout the name is empty, not null.
                if ((object)MeaLayout == null)
                {
                    return string.Empty;
                }

                // SelectedArrayIndex is passed on without being checked against ArrayNames or the
                // layout.
                return MeaLayout.GetArrayNameFromArrayIndex(SelectedArrayIndex);
            }
        }

        /// <summary>
        /// Gets the index of the selected MEA.
        /// </summary>
        public int SelectedArrayIndex
        {
            get { return selectedArrayIndex; }

            // Any int is stored, including negative values; no range check is made.
            set { selectedArrayIndex = value; }
        }

        /// <summary>
        /// No assigned electrode data set - the layout is not known at filename level
        /// </summary>
        public MeaConfig.MeaLayout MeaLayout { get; set; }

        /// <summary>
        /// Layout info of a multi linear recording.
        /// </summary>
	    public MeaConfig.MultiLinearLayoutInfo MultiLinearLayoutInfo { get; set; }

        /// <summary>
        /// Multi linear type of the recording.
        /// </summary>
	    public int MultiLinearType { get; set; }

        /// <summary>
        /// Indicates, if a recording is recorded on a MultiwellCM.
        /// </summary>
	    public int MultiwellType { get; set; }

        /// <summary>
        /// Indicates of the layout used for recording is the Mapped 24 for MultiWellMEA1536 HTS Multiwell devices.
        /// </summary>
        public bool W2100MultiWell { get; set; }

        /// <summary>
        /// Indicates if the layout used for recording is from a thrid party vendor to display a warning.
        /// </summary>
        public string ThirdPartyVendor { get; set; }

        /// <summary>
        /// Gets the duration of the recording in a string format.
        /// </summary>
        public virtual string Duration
        {
            get
            {
                if (RecordingDuration > 0)
                {
                    // RecordingDuration is divided by 1000 and passed as milliseconds, so it is
                    // read in units of a thousandth of a millisecond. For example, 3,723,000,000
                    // gives 3,723,000 ms and "01:02:03". Values from 1 to 999 give 0 ms and print
                    // "00:00:00", not "N/A". The int cast holds only up to int.MaxValue ms, about
                    // 24.8 days; larger values wrap in an unchecked context.
                    var timeSpan = new TimeSpan(0, 0, 0, 0, (int)(RecordingDuration / 1000));

                    // Only the Hours component is printed, so whole days are dropped: 25 hours
                    // shows "01:00:00".
                    return string.Format("{0:00}:{1:00}:{2:00}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
                }

                TimeSpan empty = new TimeSpan(0);

                // The recorder clock times are used only when stop is strictly after start. Equal
                // times, reversed times or two default values give "N/A". Whole days are dropped
                // here as well.
                if (TimeRecorderStop - TimeRecorderStart > empty)
                {
                    TimeSpan recordingDuration = TimeRecorderStop - TimeRecorderStart;
                    return string.Format("{0:00}:{1:00}:{2:00}", recordingDuration.Hours, recordingDuration.Minutes, recordingDuration.Seconds);
                }

                return "N/A";
            }
        }

        /// <summary>
        /// Gets the duration of the recording.
        /// </summary>
        public long RecordingDuration { get; set; }

        /// <summary>
        /// Gets device ID of the device.
        /// </summary>
        public DeviceTools.DeviceID DeviceID { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether all in one file. 
        /// </summary>
        public bool AllInOneFile { get; set; } 

        /// <summary>
        /// Creates an info from the settings files.
        /// </summary>
        /// <param name="dataFilePath"> path with filename to one the data files of the recording </param>
        /// <param name="cfgFilePath"> path of the configuration file (MC_Rack.cfg) for the persistent settings </param>
        /// <param name="info"> info which is filled in </param>
        /// <returns>
        /// The <see cref="Tools.ResultTuple"/>
        /// </returns>
        public static Tools.ResultTuple GetSettingsFileInfoForFileList(string dataFilePath, string cfgFilePath, out SettingsFileInfo info)
        {
            // GetFileNameWithoutExtension strips only the last extension, so "a.b.ext" gives the
            // base name "a.b".
            String baseName = Path.GetFileNameWithoutExtension(dataFilePath);
            string FilePath = Path.GetDirectoryName(dataFilePath);
            SettingsFileHandler settingsFileHandler = new SettingsFileHandler(FilePath, cfgFilePath);

            StreamSettingsPersistent streamSettingsPersistent;
            Tools.ResultTuple result = settingsFileHandler.OpenSettingsFile(baseName, out streamSettingsPersistent);

            if (result.IsOK())
            {
                // Both extensions come from the handler and settings types, not from dataFilePath.
                // So the path may name any file of the recording; only its directory and base name
                // are used.
                info = new SettingsFileInfo(SettingsFileHandler.SettingsExtension, StreamSettingsPersistent.SampledDataFileExtension);

                info.FileGuid = streamSettingsPersistent.RecorderDataFileSettings.FileGuid;
                info.FileDate = streamSettingsPersistent.RecorderDataFileSettings.FileDate;
                info.CultureName = streamSettingsPersistent.RecorderDataFileSettings.CultureName;
                info.PathToDataFiles = FilePath;
                info.BaseFileName = baseName; // for multi file only the base name may be stored in sampled data
                info.FileName = baseName;

                // This call runs before the assignments below. Any value it sets for
                // DataFileErrorType, SelectedArrayIndex, MeaLayout or the multi linear properties
                // is overwritten by them.
                streamSettingsPersistent.MakeSettingsFileInfo(info, true);

                info.DataFileErrorType = EnDataFileErrorType.NoError;
                info.SelectedArrayIndex = 0;
                info.MeaLayout = StreamSettings.GetMeaLayout(streamSettingsPersistent.AllSettings);

                info.MultiLinearLayoutInfo = streamSettingsPersistent.RecorderDataFileSettings.MultiLinearLayoutInfo;
                info.MultiLinearType = streamSettingsPersistent.RecorderDataFileSettings.MultiLinearType;
                info.MultiwellType = streamSettingsPersistent.RecorderDataFileSettings.MultiwellType;

                // This runs after the path and name properties are set. Moving it above those
                // assignments would hand it an info whose PathToDataFiles and FileName are still
                // null.
                StreamSettingsPersistent.GetRawDataFileSize(info);
                return result;
            }
            else
            {
                // The out parameter must be assigned on every path. On failure callers get null
                // and must check the result before using info.
                info = null;
                return result;
            }
        }

       /// <summary>
       /// Gets a new instance of the <see cref="ExperimentFileInfo"/> class.
       /// </summary>
       /// <returns>
       /// New <see cref="ExperimentFileInfo"/> object.
       /// </returns>
	    public ExperimentFileInfo GetExperimentFileInfo()
	    {
	        // Only four values are copied, and FileName takes BaseFileName rather than FileName.
	        return new ExperimentFileInfo()
	        {
	            FileName = BaseFileName,
	            FileDirectory = PathToDataFiles,
                Description = Description,
                FileDate = FileDate,
	        };
	    }

        /// <summary>
        /// Function that is used in reconstructing.
        /// </summary>
        /// <returns>
        /// True if MultiLinear type
        /// </returns>
	    public bool IsMultiLinearLayout()
	    {
	        // Zero and negative types both count as not multi linear.
	        return MultiLinearType > 0;
	    }

        /// <summary>
        /// Get the multi linear serial numbers.
        /// </summary>
        /// <returns>
        /// The multi linear serial numbers.
        /// </returns>
	    public List<string> GetMultiLinearSerialNumbers()
	    {
	        // This uses the same reference null check as SelectedArrayName. Without layout info
	        // the result is null, not an empty list, so callers must check it.
	        if ((object)MultiLinearLayoutInfo != null)
	        {
	            return MultiLinearLayoutInfo.GetSerialNumbers();
	        }

	        return null;
	    }

        #region Delete Feature

        /// <summary>
        /// Get a list with the paths of all files belonging to the BaseFileName.
        /// </summary>
        /// <returns>
        /// List with the paths of all files belonging to the BaseFileName.
        /// </returns>
        public List<string> GetAllFilesBelongingToBaseName()
        {
            // The list is built in this order: settings file, raw data files, html file, xml
            // files. The settings, single raw and html paths are added without checking that they
            // exist, so a caller deleting them must tolerate missing files.
            var deleteAssets = new List<string>();
            // Path.Combine throws if PathToDataFiles or BaseFileName is null.
            var rootFilePath = Path.Combine(PathToDataFiles, BaseFileName);

            // The trailing underscore separates the numbered parts of one recording, e.g.
            // "day_3_0001", from another recording such as "day_30".
            var staticPath = BaseFileName + "_";
            var rawDataPostFileExtension = "*." + RawDataExtension;
            var startsWithFileExtension = staticPath + rawDataPostFileExtension;
            var settingsFileExtension = Path.ChangeExtension(rootFilePath, SettingsExtension);

            deleteAssets.Add(settingsFileExtension);

            // GetFiles on this directory throws DirectoryNotFoundException if PathToDataFiles does
            // not exist.
            var directoryTxt = new DirectoryInfo(PathToDataFiles);

            string path;

            if (!IsMultiFile)
            {
                // ChangeExtension accepts the extension with or without a leading dot and replaces
                // whatever follows the last dot of the name.
                path = Path.ChangeExtension(rootFilePath, RawDataExtension);
                deleteAssets.Add(path);
            }
            else // MultiFile
            {
                // Only numbered parts matching "BaseFileName_*" are listed. A raw file named
                // exactly BaseFileName is not added in multi file mode.
                var multiFileFileInfos = directoryTxt.GetFiles(startsWithFileExtension);

                foreach (var fileInfo in multiFileFileInfos)
                {
                    var raw = Path.ChangeExtension(Path.Combine(PathToDataFiles, fileInfo.Name), RawDataExtension);
                    deleteAssets.Add(raw);
                }
            }

            var deleteInfoMessage = Path.ChangeExtension(rootFilePath, "html");
            deleteAssets.Add(deleteInfoMessage);

            // This pattern matches every xml name that merely starts with BaseFileName, e.g.
            // "day_30.xml" for "day_3", so the loop below narrows the result.
            var xmlFileInfos = directoryTxt.GetFiles(BaseFileName + "*.xml");

            for (int i = 0; i < xmlFileInfos.Length; i++)
            {
                var fileInfo = xmlFileInfos[i];

                var xmlBaseName = Path.GetFileNameWithoutExtension(fileInfo.Name);

                // Windows also matches a three-letter pattern such as "*.xml" against longer
                // extensions like ".xmlx", so this exact extension check drops those. It is an
                // ordinal, case-sensitive comparison, so ".XML" is dropped too. The base name test
                // then keeps, for BaseFileName "day_3", only "day_3.xml" and names starting with
                // "day_3_". It drops "day_30.xml", which the broad pattern also returned.
                if (fileInfo.Extension == ".xml"
                    && (string.Equals(xmlBaseName, BaseFileName, StringComparison.OrdinalIgnoreCase)
                        || xmlBaseName.StartsWith(staticPath, StringComparison.OrdinalIgnoreCase)))
                {
                    deleteAssets.Add(fileInfo.FullName);
                }
            }

            return deleteAssets;
        }

        #endregion
    }
}
