/*
 * Holds a recording's list of stream settings together with its data-file info and version,
 * reports which kinds of streams are present, and converts the whole set to and from XML. Most
 * queries scan AllSettings in order and pick streams by the StreamType and SpecificType pair of
 * their StreamID, and many Has methods simply wrap the matching Get method. MakeSettingsFileInfo
 * gathers these answers into a SettingsFileInfo, along with the MEA naming, timing and per-stream
 * counts. GetRawDataFileSize then sizes the raw data files that this info names. ToXmlString
 * writes the root element, then the data-file info, then each stream in that order; FromXmlString
 * reads them back in the same order and rebuilds multi-well layout data stored at data-file
 * version 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using NorneMex.Core.Streams;
using Branelor.MeaConfigurations;
using CaldaNor;


namespace Branelor.DataInterface
{
    /// <summary>
    /// Class for serializing raw data file settings.
    /// </summary>
    public class StreamSettingsPersistent
    {
        /// <summary>
        /// Both constructors set this to 2. FromXmlString replaces it with the root element's
        /// Version attribute, and ToXmlString writes it back out as that attribute.
        /// </summary>
        public int Version { get; private set; }
        /// <summary>
        /// Every query below scans this list from front to back. When several entries match, list
        /// order decides which one a single-result getter returns.
        /// </summary>
        public List<StreamSettings> AllSettings { get; private set; }
        /// <summary>
        /// Supplies the file-layout flags, timing, trigger and multi-well data that
        /// MakeSettingsFileInfo copies. FromXmlString can briefly leave it null when the data-file
        /// XML can't be read, and it throws only after the stream list has been parsed.
        /// </summary>
        public DataFileInfo RecorderDataFileSettings { get; private set; }

        /// <summary>
        /// Appended after a dot to every name that GetDataFileName builds. It is a public static
        /// field, so changing it affects all instances.
        /// </summary>
        public static string SampledDataFileExtension = "msrd";

        /// <summary>
        /// Builds the raw data file name from the base name. With AllInOneFile set, both selectors
        /// are ignored. Otherwise a serial number alone or an array name alone is appended after an
        /// underscore, and having neither gives the plain name. For example, base "rec" with serial
        /// "123" and no array name gives "rec_123.msrd". When both selectors are non-empty, no
        /// branch matches and the method returns null.
        /// </summary>
        public string GetDataFileName(string baseFileName, string selectedArrayName, string selectedSerialNumber)
        {

            if (RecorderDataFileSettings.AllInOneFile)
            {
                return baseFileName + "." + SampledDataFileExtension;
            }
            else
            {
                if (String.IsNullOrEmpty(selectedArrayName) && !String.IsNullOrEmpty(selectedSerialNumber))
                {
                    return baseFileName + "_" + selectedSerialNumber + "." + SampledDataFileExtension;
                }
                else if (!String.IsNullOrEmpty(selectedArrayName) && String.IsNullOrEmpty(selectedSerialNumber))
                {
                    return baseFileName + "_" + selectedArrayName + "." + SampledDataFileExtension;
                }
                else if (String.IsNullOrEmpty(selectedArrayName) && String.IsNullOrEmpty(selectedSerialNumber))
                {
                    return baseFileName + "." + SampledDataFileExtension;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the electrode raw data settings.
        /// </summary>
        /// <returns>the electrode raw data settings.</returns>
        public SampledDataStreamSettings GetElectrodeRawDataSettings()
        {
            // Only SampledDataStreamSettings entries are considered, so an electrode stream stored
            // as a plain StreamSettings is skipped. Returns the first entry with ElectrodeRawData
            // type and Default specific type, or null if there is none.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.ElectrodeRawData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.Default
                    select settings).FirstOrDefault();
        }

        /// <summary>
        /// True exactly when GetElectrodeRawDataSettings finds a stream. The other Has methods that
        /// wrap a getter use the same test against null.
        /// </summary>
        public bool HasElectrodeRawData()
        {
            return GetElectrodeRawDataSettings() != null ? true : false;
        }

        /// <summary>
        /// Returns layout of the MEA array.
        /// </summary>
        /// <returns>layout of the MEA array.</returns>
        public MeaLayout GetElectrodeMeaLayout()
        {
            // Runs the query twice: once inside HasElectrodeRawData and again to fetch the layout.
            // Returns null when no electrode raw stream exists, and otherwise passes on that
            // stream's own MeaLayout.
            return HasElectrodeRawData() ? GetElectrodeRawDataSettings().MeaLayout : null;
        }

        /// <summary>
        /// Returns overall layout of the MEA array.
        /// </summary>
        /// <returns>layout of the MEA array.</returns>
        public MeaLayout GetGlobalMeaLayout()
        {
            // Delegates to StreamSettings.GetMeaLayout over the whole list rather than over one
            // stream type. MakeSettingsFileInfo makes the same call and falls back to the analog
            // or digital layout when it yields null.
            return StreamSettings.GetMeaLayout(AllSettings);
        }


        /// <summary>
        /// Returns the filtered data settings.
        /// </summary>
        /// <returns>the list with the filtered data settings.</returns>
        public List<StreamSettings> GetFilterDataSettings()
        {
            // Collects every filtered stream, electrode or auxiliary, whose SpecificType is
            // FilteredData. Unlike the single-result getters, this includes plain StreamSettings
            // entries, and it keeps list order.
            return (from settings in AllSettings
                    where ((settings.StreamID.StreamType == EnStreamType.ElectrodeRawData ||
                             settings.StreamID.StreamType == EnStreamType.AuxData) &&
                            settings.StreamID.SpecificType == EnStreamSpecificType.FilteredData)
                    select settings).ToList();
        }

        public bool HasFilterData()
        {
            // Builds the whole filtered list only to test whether its count is above zero.
            return GetFilterDataSettings().Count > 0 ? true : false;
        }

        /// <summary>
        /// Returns info of the first filter (mostly needed on UI levels)
        /// </summary>
        internal MeaLayout GetFirstFilterMeaLayout()
        {
            // The guard keeps First() from throwing on an empty sequence. The filter query then
            // runs again to take the first filtered stream's layout.
            if (!HasFilterData()) return null;
            return (from settings in GetFilterDataSettings()
                    select settings).First().MeaLayout;
        }


        /// <summary>
        /// Returns the analog raw data settings.
        /// </summary>
        /// <returns>the analog raw data settings.</returns>
        public SampledDataStreamSettings GetAnalogRawDataSettings()
        {
            // Analog raw data is stored as an AuxData stream with AnalogRawData as its specific
            // type. Returns the first sampled match, or null.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.AuxData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.AnalogRawData
                    select settings).FirstOrDefault();
        }

        public bool HasAnalogRawData()
        {
            return GetAnalogRawDataSettings() != null ? true : false;
        }

        internal MeaLayout GetAnalogMeaLayout()
        {
            // MakeSettingsFileInfo uses this layout both as the first fallback for MeaName and
            // MeaID and to count the analog channels.
            return HasAnalogRawData() ? GetAnalogRawDataSettings().MeaLayout : null;
        }

        public bool HasGyroscopeData()
        {
            return GetGyroscopeDataSettings() != null ? true : false;
        }

        /// <summary>
        /// Returns the gyroscope data settings.
        /// </summary>
        /// <returns>the gyroscope data settings.</returns>
        public SampledDataStreamSettings GetGyroscopeDataSettings()
        {
            // Gyroscope streams are AuxData streams with GyroscopeData as their specific type, and
            // only sampled entries qualify. MakeSettingsFileInfo reads their sample rate and
            // channel counts.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.AuxData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.GyroscopeData
                    select settings).FirstOrDefault();
        }

        internal MeaLayout GetGyroscopeMeaLayout()
        {
            return HasGyroscopeData() ? GetGyroscopeDataSettings().MeaLayout : null;
        }

        public bool HasAccelerationData()
        {
            return GetAccelerationDataSettings() != null ? true : false;
        }

        public SampledDataStreamSettings GetAccelerationDataSettings()
        {
            // Acceleration streams are found the same way, as sampled AuxData entries with
            // AccelerationData as their specific type. The first match wins.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.AuxData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.AccelerationData
                    select settings).FirstOrDefault();
        }

        public bool HasOptoStimData()
        {
            return GetOptoStimDataSettings() != null ? true : false;
        }

        public SampledDataStreamSettings GetOptoStimDataSettings()
        {
            // Optogenetic stimulation streams are sampled AuxData entries with
            // OptogeneticStimulation as their specific type. Returns null when none is present.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.AuxData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.OptogeneticStimulation
                    select settings).FirstOrDefault();
        }

        internal MeaLayout GetAccelerationMeaLayout()
        {
            return HasAccelerationData() ? GetAccelerationDataSettings().MeaLayout : null;
        }

        internal MeaLayout GetOptoStimMeaLayout()
        {
            return HasOptoStimData() ? GetOptoStimDataSettings().MeaLayout : null;
        }

        /// <summary>
        /// Returns the digital raw data settings.
        /// </summary>
        /// <returns>the digital raw data settings.</returns>
        public SampledDataStreamSettings GetDigitalRawDataSettings()
        {
            // Digital raw data has its own DigitalData stream type with DigitalRawData as its
            // specific type. MakeSettingsFileInfo uses this stream's layout as the second fallback
            // for MeaName and MeaID.
            return (from settings in AllSettings.OfType<SampledDataStreamSettings>()
                    where settings.StreamID.StreamType == EnStreamType.DigitalData &&
                          settings.StreamID.SpecificType == EnStreamSpecificType.DigitalRawData
                    select settings).FirstOrDefault();
        }

        public bool HasDigitalRawData()
        {
            return GetDigitalRawDataSettings() != null ? true : false;
        }

        internal MeaLayout GetDigitalMeaLayout()
        {
            return HasDigitalRawData() ? GetDigitalRawDataSettings().MeaLayout : null;
        }

        internal MeaLayout GetQualityMeaLayout()
        {
            // HasQualityData and GetQualityDataSettings apply the same DigitalData/Quality test,
            // so once the check passes the getter finds the same entry.
            return HasQualityData() ? GetQualityDataSettings().MeaLayout : null;
        }

        internal MeaLayout GetTbsiQualityMeaLayout()
        {
            // Same pairing as the quality layout, with Tbsi as the specific type.
            return HasTbsiQualityData() ? GetTbsiQualityDataSettings().MeaLayout : null;
        }

        /// <summary>
        /// Checks only sampled entries, looking for an electrode or auxiliary stream with
        /// HighpassFiltered as its specific type. GetCrossChannelDataSettings applies the same type
        /// test to all entries, including plain StreamSettings.
        /// </summary>
        public bool HasCrossChannelData()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.ElectrodeRawData &&
                    sampledDataStream.StreamID.StreamType != EnStreamType.AuxData) continue;
                if (sampledDataStream.StreamID.SpecificType != EnStreamSpecificType.HighpassFiltered) continue;// only highpass for now
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sideband data here means a sampled DigitalData stream whose specific type is
        /// Temperature. The first match ends the scan.
        /// </summary>
        public bool HasSidebandData()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType != EnStreamSpecificType.Temperature) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same scan shape as HasSidebandData, with Quality as the specific type.
        /// GetQualityDataSettings returns the entry this test finds.
        /// </summary>
        public bool HasQualityData()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType != EnStreamSpecificType.Quality) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same scan again, with Tbsi as the specific type. It is paired with
        /// GetTbsiQualityDataSettings.
        /// </summary>
        public bool HasTbsiQualityData()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType != EnStreamSpecificType.Tbsi) continue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first sampled DigitalData stream with Temperature as its specific type, or
        /// null. Plain StreamSettings entries are skipped even when their IDs would match.
        /// </summary>
        public SampledDataStreamSettings GetSidebandDataSettings()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType == EnStreamSpecificType.Temperature)
                {
                    return sampledDataStream;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first sampled DigitalData/Quality stream, or null. Its test matches
        /// HasQualityData.
        /// </summary>
        public SampledDataStreamSettings GetQualityDataSettings()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType == EnStreamSpecificType.Quality)
                {
                    return sampledDataStream;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first sampled DigitalData/Tbsi stream, or null. Its test matches
        /// HasTbsiQualityData.
        /// </summary>
        public SampledDataStreamSettings GetTbsiQualityDataSettings()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                var sampledDataStream = (SampledDataStreamSettings)stream;
                if (sampledDataStream.StreamID.StreamType != EnStreamType.DigitalData) continue;
                if (sampledDataStream.StreamID.SpecificType == EnStreamSpecificType.Tbsi)
                {
                    return sampledDataStream;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the list with the sampled data stream settings.
        /// </summary>
        /// <returns>the list with the sampled data stream settings.</returns>
        public List<SampledDataStreamSettings> GetSampledDataStreamSettings()
        {
            // Keeps only entries whose runtime type is SampledDataStreamSettings, in list order.
            // An empty list, or one with no sampled entries, yields an empty list rather than
            // null.
            var sampledDataStreams = new List<SampledDataStreamSettings>();
            foreach (var stream in AllSettings)
            {
                if (stream is SampledDataStreamSettings)
                    sampledDataStreams.Add((SampledDataStreamSettings)stream);
            }
            return sampledDataStreams;

        }

        /// <summary>
        /// Matches by StreamID.Equals and stops at the first equal entry. If that entry is not a
        /// SampledDataStreamSettings, the as-cast yields null even when a later entry would
        /// qualify.
        /// </summary>
        public SampledDataStreamSettings GetSampledDataStreamSettings(StreamID streamID)
        {
            foreach (var streamSetting in AllSettings)
            {
                if (streamSetting.StreamID.Equals(streamID))
                    return streamSetting as SampledDataStreamSettings;
            }

            return null;
        }


        /// <summary>
        /// Any entry counts, sampled or not, as long as its StreamType is TriggerEvent. The
        /// specific type is not checked.
        /// </summary>
        public bool HasTriggerEvents()
        {
            foreach (var stream in AllSettings)
            {
                if (stream.StreamID.StreamType == EnStreamType.TriggerEvent)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the StreamType is tested here, so any sampled SpikeCutouts stream counts.
        /// HasSpikeCutouts also requires SpikeCutouts as the specific type.
        /// </summary>
        public bool HasSegments()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                if (((SampledDataStreamSettings)stream).StreamID.StreamType == EnStreamType.SpikeCutouts)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks all entries, not only sampled ones, and needs both StreamType and SpecificType to
        /// be SpikeTimestamps. GetTimestampSettings collects entries with the same test.
        /// </summary>
        public bool HasSpikeTimestamps()
        {
            foreach (var stream in AllSettings)
            {
                if (stream.StreamID.StreamType != EnStreamType.SpikeTimestamps) continue;
                if (stream.StreamID.SpecificType == EnStreamSpecificType.SpikeTimestamps) return true;
            }

            return false;
        }

        /// <summary>
        /// Returns every TriggerEvent entry in list order, with no specific-type filter.
        /// MakeSettingsFileInfo uses it to build the trigger tooltip.
        /// </summary>
        public List<StreamSettings> GetTriggerEventSettings()
        {
            var settings = new List<StreamSettings>();
            foreach (var stream in AllSettings)
            {
                if (stream.StreamID.StreamType != EnStreamType.TriggerEvent) continue;
                settings.Add(stream);
            }
            return settings;
        }

        /// <summary>
        /// Requires a sampled entry whose StreamType and SpecificType are both SpikeCutouts.
        /// </summary>
        public bool HasSpikeCutouts()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                if (((SampledDataStreamSettings)stream).StreamID.StreamType != EnStreamType.SpikeCutouts) continue;
                if (((SampledDataStreamSettings)stream).StreamID.SpecificType == EnStreamSpecificType.SpikeCutouts)
                    return true;
            }

            return false;
        }


        /// <summary>
        /// The switch has a single case, so entries of other stream types fall through and are
        /// skipped. Inside the case, continue moves on to the next entry of the foreach, both after
        /// rejecting a wrong specific type and after adding a match.
        /// </summary>
        public List<StreamSettings> GetTimestampSettings()
        {
            var settings = new List<StreamSettings>();
            foreach (var stream in AllSettings)
            {
                switch (stream.StreamID.StreamType)
                {
                    case EnStreamType.SpikeTimestamps:
                        {
                            if (stream.StreamID.SpecificType != EnStreamSpecificType.SpikeTimestamps) continue;
                            settings.Add(stream);
                            continue;
                        }
                }
            }
            return settings;
        }
        /// <summary>
        /// Looks up any entry by StreamID.Equals regardless of its stream type, and returns the
        /// first match or null.
        /// </summary>
        public StreamSettings GetTimestampSettings(StreamID streamID)
        {
            foreach (var streamSetting in AllSettings)
            {
                if (streamSetting.StreamID.Equals(streamID))
                    return streamSetting as StreamSettings;
            }

            return null;
        }

        /// <summary>
        /// Same one-case switch as GetTimestampSettings. It keeps entries, sampled or not, whose
        /// StreamType and SpecificType are both SpikeCutouts.
        /// </summary>
        public List<StreamSettings> GetCutoutSettings()
        {
            var settings = new List<StreamSettings>();
            foreach (var stream in AllSettings)
            {
                switch (stream.StreamID.StreamType)
                {
                    case EnStreamType.SpikeCutouts:
                        {
                            if (stream.StreamID.SpecificType != EnStreamSpecificType.SpikeCutouts) continue;
                            settings.Add(stream);
                            continue;
                        }
                }
            }
            return settings;
        }

        /// <summary>
        /// Same lookup as GetTimestampSettings(StreamID): the first entry equal to the ID, of any
        /// stream type, or null.
        /// </summary>
        public StreamSettings GetCutoutSettings(StreamID streamID)
        {
            foreach (var streamSetting in AllSettings)
            {
                if (streamSetting.StreamID.Equals(streamID))
                    return streamSetting as StreamSettings;
            }

            return null;
        }

        /// <summary>
        /// Sweeps are stored as StimSpikeCutouts streams. Only sampled entries with
        /// StimSpikeCutouts as both StreamType and SpecificType count.
        /// </summary>
        public bool HasSweeps()
        {
            foreach (var stream in AllSettings)
            {
                if (!(stream is SampledDataStreamSettings)) continue;
                if (((SampledDataStreamSettings)stream).StreamID.StreamType != EnStreamType.StimSpikeCutouts) continue;
                if (((SampledDataStreamSettings)stream).StreamID.SpecificType == EnStreamSpecificType.StimSpikeCutouts)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects StimSpikeCutouts streams of either settings class. MakeSettingsFileInfo uses
        /// them for the sweeps tooltip and the stream ID list.
        /// </summary>
        public List<StreamSettings> GetSweepsSettings()
        {
            var settings = new List<StreamSettings>();
            foreach (var stream in AllSettings)
            {
                switch (stream.StreamID.StreamType)
                {
                    case EnStreamType.StimSpikeCutouts:
                        {
                            if (stream.StreamID.SpecificType != EnStreamSpecificType.StimSpikeCutouts) continue;
                            settings.Add(stream);
                            continue;
                        }
                }
            }
            return settings;
        }

        /// <summary>
        /// ElectrodeRawData and AuxData share one case, and within it only HighpassFiltered entries
        /// are kept.
        /// </summary>
        public List<StreamSettings> GetCrossChannelDataSettings()
        {
            var settings = new List<StreamSettings>();
            foreach (var stream in AllSettings)
            {
                switch (stream.StreamID.StreamType)
                {
                    case EnStreamType.ElectrodeRawData:
                    case EnStreamType.AuxData:
                        {
                            if (stream.StreamID.SpecificType != EnStreamSpecificType.HighpassFiltered) continue;
                            settings.Add(stream);
                            continue;
                        }
                }
            }
            return settings;
        }

        /// <summary>
        /// Starts with an empty stream list and a fresh DataFileInfo, so the queries and
        /// MakeSettingsFileInfo can run at once. FromXmlString builds its result from this
        /// constructor.
        /// </summary>
        public StreamSettingsPersistent()
        {
            Version = 2;
            RecorderDataFileSettings = new DataFileInfo();
            AllSettings = new List<StreamSettings>();
        }

        /// <summary>
        /// Uses the given DataFileInfo as the recorder settings instead of creating a new one. The
        /// stream list still starts empty.
        /// </summary>
        public StreamSettingsPersistent(DataFileInfo dfi)
        {
            Version = 2;
            RecorderDataFileSettings = dfi;
            AllSettings = new List<StreamSettings>();
        }

        /// <summary>
        /// Fills the caller's SettingsFileInfo in place, in this order: presence flags, optional
        /// selection flags, MEA naming, recorder timing, then per-stream rates, channel counts,
        /// tooltips and stream IDs. With setSelection, each Is...Selected flag copies its presence
        /// flag, so every present stream starts out selected. Without it, the caller's selections
        /// are left as they were.
        /// </summary>
        public void MakeSettingsFileInfo(SettingsFileInfo info, bool setSelection)
        {
            info.AllInOneFile = RecorderDataFileSettings.AllInOneFile;
            info.FileGuid = RecorderDataFileSettings.FileGuid;
            info.HasElectrodeRawData = HasElectrodeRawData();
            info.HasAnalogRawData = HasAnalogRawData();
            info.HasGyroscopeData = HasGyroscopeData();
            info.HasAccelerationData = HasAccelerationData();
            info.HasOptoStimData = HasOptoStimData();
            info.HasDigitalRawData = HasDigitalRawData();
            info.HasQualityData = HasQualityData();
            info.HasTbsiQualityData = HasTbsiQualityData();
            info.HasTriggerEvents = HasTriggerEvents();
            info.HasSpikeTimestamps = HasSpikeTimestamps();
            info.HasSpikeCutouts = HasSpikeCutouts();
            info.HasSweeps = HasSweeps();
            info.HasFilterData = HasFilterData();
            info.HasCrossChannelData = HasCrossChannelData();
            info.MultiLinearType = RecorderDataFileSettings.MultiLinearType;
            info.MultiLinearLayoutInfo = RecorderDataFileSettings.MultiLinearLayoutInfo;
            info.W2100MultiWell = RecorderDataFileSettings.W2100MultiWell;

            if (setSelection)
            {
                info.IsElectrodeRawDataSelected = HasElectrodeRawData();
                info.IsAnalogRawDataSelected = HasAnalogRawData();
                info.IsGyroscopeDataSelected = HasGyroscopeData();
                info.IsAccelerationDataSelected = HasAccelerationData();
                info.IsOptoStimDataSelected = HasOptoStimData();
                info.IsDigitalRawDataSelected = HasDigitalRawData();
                info.IsQualityDataSelected = HasQualityData();
                info.IsTbsiQualityDataSelected = HasTbsiQualityData();
                info.IsTriggerEventsSelected = HasTriggerEvents();
                info.IsSpikeTimestampsSelected = HasSpikeTimestamps();
                info.IsSpikeCutoutsSelected = HasSpikeCutouts();
                info.IsSweepsSelected = HasSweeps();
                info.IsFilterDataSelected = HasFilterData();
                info.IsCrossChannelDataSelected = HasCrossChannelData();
            }

            // The global layout wins. Only when it is null are the analog and then the digital
            // layouts tried for MeaName and MeaID, and in that case the layout is treated as
            // single-array.
            var meaLayout = StreamSettings.GetMeaLayout(AllSettings);
            if (meaLayout != null)
            {
                info.MeaName = meaLayout.MeaName;
                info.MeaID = meaLayout.MeaID;
                // A layout with 6 arrays, for example, sets IsMultiwellLayout and appends 6 names
                // in index order. A single array gives false and one name.
                info.IsMultiwellLayout = (meaLayout.GetNumberOfArrays() > 1);
                for (int i = 0, count = meaLayout.GetNumberOfArrays(); i < count; i++)
                {
                    var name = meaLayout.GetArrayNameFromArrayIndex(i);
                    // Names are appended to the existing ArrayNames list, which this method does
                    // not clear. GetRawDataFileSize later builds one file name per entry of that
                    // list.
                    info.ArrayNames.Add(name);
                }
            }
            else // No meaLayout in electrode or digital Data
            {
                if (HasAnalogRawData())
                {
                    info.MeaName = GetAnalogMeaLayout().MeaName;
                    info.MeaID = GetAnalogMeaLayout().MeaID;
                }
                else if (HasDigitalRawData())
                {
                    info.MeaName = GetDigitalMeaLayout().MeaName;
                    info.MeaID = GetDigitalMeaLayout().MeaID;
                }
                else
                {
                    // When there is no layout source at all, MeaName and MeaID become empty
                    // strings.
                    info.MeaName = string.Empty;
                    info.MeaID = string.Empty;
                }
                info.IsMultiwellLayout = false;
            }

            // Timing, trigger, software version, source and device values are copied unchanged
            // from the recorder settings, whichever streams exist.
            info.TimeRecorderStart = RecorderDataFileSettings.DateTimeRecorderStart;
            info.TimeRecorderStop = RecorderDataFileSettings.DateTimeRecorderStop;
            info.TimeFirstRecordedData = RecorderDataFileSettings.DateTimeFirstRecordedData;
            info.RecordingDuration = RecorderDataFileSettings.Duration;
            info.StartTriggerStreamGuid = RecorderDataFileSettings.StartTriggerStreamGuid;
            info.StopTriggerStreamGuid = RecorderDataFileSettings.StopTriggerStreamGuid;
            info.StartTriggerType = RecorderDataFileSettings.StartTriggerType;
            info.StopTriggerType = RecorderDataFileSettings.StopTriggerType;
            info.SoftwareVersion = RecorderDataFileSettings.SwVersion;
            info.DataSource = RecorderDataFileSettings.DataSource;
            info.DeviceID = RecorderDataFileSettings.DeviceID;
            // There are several files per recording only when data isn't all in one file and
            // MultiwellType is positive. For example, AllInOneFile false with MultiwellType 2
            // gives true, while MultiwellType 0 gives false.
            info.IsMultiFile = (!RecorderDataFileSettings.AllInOneFile && RecorderDataFileSettings.MultiwellType > 0);

            // A new list replaces any earlier one. IDs are then added in a fixed order: electrode,
            // analog, gyroscope, acceleration, opto stimulation, digital, quality, Tbsi quality,
            // spike timestamps, cutouts, sweeps, filtered, cross-channel and trigger streams.
            info.StreamIDs = new List<StreamID>();

            if (HasElectrodeRawData())
            {
                var electrodeRawDataSettings = GetElectrodeRawDataSettings();
                info.ElectrodeDataSampleRate = electrodeRawDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                // The total comes from the layout's recording electrodes, while the selected count
                // comes from the stream's channel state map, so the two can differ.
                info.TotalElectrodeChannels = GetElectrodeMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedElectrodeChannels = electrodeRawDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(electrodeRawDataSettings.StreamID);
            }

            if (HasAnalogRawData())
            {
                var analogRawDataSettings = GetAnalogRawDataSettings();
                info.AnalogDataSampleRate = analogRawDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalAnalogChannels = GetAnalogMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedAnalogChannels = analogRawDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(analogRawDataSettings.StreamID);
            }

            if (HasGyroscopeData())
            {
                var gyroscopeDataSettings = GetGyroscopeDataSettings();
                info.GyroscopeDataSampleRate = gyroscopeDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalGyroscopeChannels = GetGyroscopeMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedGyroscopeChannels = gyroscopeDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(gyroscopeDataSettings.StreamID);
            }

            if (HasAccelerationData())
            {
                var accelerationDataSettings = GetAccelerationDataSettings();
                info.AccelerationDataSampleRate = accelerationDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalAccelerationChannels = GetAccelerationMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedAccelerationChannels = accelerationDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(accelerationDataSettings.StreamID);
            }

            if (HasOptoStimData())
            {
                var optoStimDataSettings = GetOptoStimDataSettings();
                info.OptoStimDataSampleRate = optoStimDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalOptoStimChannels = GetOptoStimMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedOptoStimChannels = optoStimDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(optoStimDataSettings.StreamID);
            }

            if (HasDigitalRawData())
            {
                var digitalRawDataSettings = GetDigitalRawDataSettings();
                info.DigitalDataSampleRate = digitalRawDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalDigitalChannels = GetDigitalMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedDigitalChannels = digitalRawDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(digitalRawDataSettings.StreamID);
            }

            if (HasQualityData())
            {
                var qualityDataSettings = GetQualityDataSettings();
                info.QualityDataSampleRate = qualityDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalQualityChannels = GetQualityMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedQualityChannels = qualityDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(qualityDataSettings.StreamID);
            }

            if (HasTbsiQualityData())
            {
                var tbsiQualityDataSettings = GetTbsiQualityDataSettings();
                info.TbsiQualityDataSampleRate = tbsiQualityDataSettings.PhysicalUnitInfoHandler.GetSampleRate();
                info.TotalTbsiQualityChannels = GetTbsiQualityMeaLayout().GetNumberOfRecordingElectrodes();
                info.SelectedTbsiQualityChannels = tbsiQualityDataSettings.ChannelStateMap.GetNumberOfSelectedChannels();
                info.StreamIDs.Add(tbsiQualityDataSettings.StreamID);
            }
            
            // Each tooltip line has the form Name: DisplayName-Instance, with a newline after
            // every entry except the last. For two streams, A from X instance 1 and B from Y
            // instance 2, the tooltip is "A: X-1\nB: Y-2".
            if (HasSpikeTimestamps())
            {
                var settingsList = GetTimestampSettings();
                info.SpikeTimestampToolTip = string.Empty;
                // WithIndex supplies IsLast, which is used to leave the newline off the final
                // entry.
                foreach (var item in settingsList.WithIndex())
                {
                    var streamSettings = item.Value;
                    if (streamSettings.StreamID.SourceInstrumentID != null)
                    {

                        var toolTipText = String.Format("{0}: {1}-{2}",
                            streamSettings.StreamID.Name,
                            streamSettings.StreamID.SourceInstrumentID.DisplayName,
                            streamSettings.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast) toolTipText += "\n";
                        info.SpikeTimestampToolTip += toolTipText;
                    }
                    // The ID is added for every timestamp stream, whether or not it has a source
                    // instrument and a tooltip line.
                    info.StreamIDs.Add(streamSettings.StreamID);
                }
            }

            // Cutout streams follow the same tooltip and ID pattern, using only entries whose
            // StreamType and SpecificType are both SpikeCutouts.
            if (HasSpikeCutouts())
            {
                var settingsList = GetCutoutSettings();
                info.SpikeCutoutToolTip = string.Empty;
                foreach (var item in settingsList.WithIndex())
                {
                    var streamSettings = item.Value;
                    if (streamSettings.StreamID.SourceInstrumentID != null)
                    {
                        var toolTipText = String.Format("{0}: {1}-{2}",
                            streamSettings.StreamID.Name,
                            streamSettings.StreamID.SourceInstrumentID.DisplayName,
                            streamSettings.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast) toolTipText += "\n";
                        info.SpikeCutoutToolTip += toolTipText;
                    }
                    info.StreamIDs.Add(streamSettings.StreamID);
                }
            }

            // Sweep streams follow the same pattern. Their IDs come after the cutout IDs.
            if (HasSweeps())
            {
                var settingsList = GetSweepsSettings();
                info.SweepsToolTip = string.Empty;
                foreach (var item in settingsList.WithIndex())
                {
                    var streamSettings = item.Value;
                    if (streamSettings.StreamID.SourceInstrumentID != null)
                    {
                        var toolTipText = String.Format("{0}: {1}-{2}",
                            streamSettings.StreamID.Name,
                            streamSettings.StreamID.SourceInstrumentID.DisplayName,
                            streamSettings.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast) toolTipText += "\n";
                        info.SweepsToolTip += toolTipText;
                    }

                    info.StreamIDs.Add(streamSettings.StreamID);
                }
            }

            // Filtered streams of either settings class get the same per-stream tooltip lines, and
            // their IDs are added after the sweeps.
            if (HasFilterData())
            {
                var settingsList = GetFilterDataSettings();
                    info.FilterToolTip = string.Empty;
                    foreach (var item in settingsList.WithIndex())
                    {
                        var streamSettings = item.Value;
                        if (streamSettings.StreamID.SourceInstrumentID != null)
                        {
                            var toolTipText = String.Format("{0}: {1}-{2}",
                                streamSettings.StreamID.Name,
                                streamSettings.StreamID.SourceInstrumentID.DisplayName,
                                streamSettings.StreamID.SourceInstrumentID.Instance);
                            if (!item.IsLast) toolTipText += "\n";
                            info.FilterToolTip += toolTipText;
                        }
                        info.StreamIDs.Add(streamSettings.StreamID);
                    }
                }
            // Cross-channel streams get the same per-stream tooltip lines, and their IDs are added
            // after the filtered streams.
            if (HasCrossChannelData()) {
                var settingsList = GetCrossChannelDataSettings();
                info.FilterToolTip = string.Empty;
                foreach (var item in settingsList.WithIndex())
                {
                    var streamSettings = item.Value;
                    if (streamSettings.StreamID.SourceInstrumentID != null)
                    {
                        var toolTipText = String.Format("{0}: {1}-{2}",
                            streamSettings.StreamID.Name,
                            streamSettings.StreamID.SourceInstrumentID.DisplayName,
                            streamSettings.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast) toolTipText += "\n";
                        info.FilterToolTip += toolTipText;
                    }
                    info.StreamIDs.Add(streamSettings.StreamID);
                }
            }

            // Every trigger stream is listed in list order, and its ID is recorded last of all.
            if (HasTriggerEvents())
            {
                var triggers = GetTriggerEventSettings();
                info.TriggerEventToolTip = string.Empty;
                foreach (var item in triggers.WithIndex())
                {
                    var streamSettings = item.Value;
                    if (streamSettings.StreamID.SourceInstrumentID != null)
                    {
                        var toolTipText = String.Format("{0}: {1}-{2}",
                            streamSettings.StreamID.Name,
                            streamSettings.StreamID.SourceInstrumentID.DisplayName,
                            streamSettings.StreamID.SourceInstrumentID.Instance);
                        if (!item.IsLast) toolTipText += "\n";
                        info.TriggerEventToolTip += toolTipText;
                    }
                    info.StreamIDs.Add(streamSettings.StreamID);
                }
            }
        }

        /// <summary>
        /// Sets info.FileSize from the raw data files on disk, naming them from PathToDataFiles,
        /// BaseFileName and FileExtensionRawData, and flags NoRawDataFile when an expected file is
        /// missing. Multi-file recordings sum one file per array name, multi-linear layouts use the
        /// file for the first serial number, and everything else uses the single base file.
        /// </summary>
        public static void GetRawDataFileSize(SettingsFileInfo info)
        {
            var pathToFile = Path.Combine(info.PathToDataFiles, info.BaseFileName);
            // The multi-file branch adds each length to the current FileSize, so whatever value
            // the caller left there is included in the sum. Any missing file resets FileSize to 0
            // and ends the method at once.
            if (info.IsMultiFile == true)
            {
                foreach (string arrayName in info.ArrayNames)
                {
                    // Array names beginning with '?' have no file and are skipped.
                    if (!arrayName.StartsWith("?"))
                    {


                        // For example, combined path P with array name A1 and extension msrd gives
                        // P_A1.msrd.
                        var fileName = pathToFile + "_" + arrayName + "." + info.FileExtensionRawData;
                        if (File.Exists(fileName))
                        {
                            var fileInfo = new FileInfo(fileName);
                            info.FileSize += fileInfo.Length;
                        }
                        else
                        {
                            info.FileSize = 0;
                            info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
                            return;
                        }
                    }
                }
            }
            else
            {
                // Only the first entry of GetMultiLinearSerialNumbers is sized. The method returns
                // here whether or not that file exists, so the single-file name below is never
                // tried for this layout.
                if (info.IsMultiLinearLayout())
                {
                    var fn = pathToFile + "_" + info.GetMultiLinearSerialNumbers()[0] + "." +                        info.FileExtensionRawData;
                    if (File.Exists(fn))
                    {
                        var fileInfo = new FileInfo(fn);
                        info.FileSize = fileInfo.Length;
                    }
                    else
                    {
                        info.FileSize = 0;
                        info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
                    }
                    return;
                }

                // Plain case: one file named from the base path and the extension, whose length
                // replaces FileSize.
                var fileName = pathToFile + "." + info.FileExtensionRawData;
                if (File.Exists(fileName))
                {
                    var fileInfo = new FileInfo(fileName);
                    info.FileSize = fileInfo.Length;
                    return;
                }

                info.FileSize = 0;
                info.DataFileErrorType = SettingsFileInfo.EnDataFileErrorType.NoRawDataFile;
            }
        }

        /// <summary>
        /// Serializes the object into an XML string.
        /// </summary>
        /// <returns>the string in XML format.</returns>
        public string ToXmlString()
        {
            var stringWriter = new StringWriter();

            // The XmlWriter writes into the StringWriter, and with default settings it starts with
            // an XML declaration. The text is complete only after the flush and the dispose at the
            // end of the using block, which is why the string is taken afterwards.
            using (var writer = XmlWriter.Create(stringWriter))
            {
                writer.WriteStartElement(@"StreamSettingsPersistent");
                // The version goes out as an attribute of the root element, where FromXmlString
                // reads it before any child.
                writer.WriteAttributeString(@"Version", Version.ToString());
                //write the variable one by one.
                string outerXml = RecorderDataFileSettings.GetXmlString();
                // WriteRaw inserts the data-file XML without escaping or checking it. It must be
                // one element, because FromXmlString reads the first child back with a single
                // ReadOuterXml call.
                writer.WriteRaw(outerXml);
                writer.WriteStartElement("AllSettings");
                foreach (var settings in AllSettings)
                {
                    // Each stream writes its own element into AllSettings in list order.
                    // FromXmlString accepts only elements named SampledDataStreamSettings or
                    // StreamSettings here.
                    settings.Write(writer);
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.Flush();
            }

            return stringWriter.ToString();
        }
        #region From
        /// <summary>
        /// Parses XML in the layout that ToXmlString writes and hands the result out through
        /// streamSettingsPersistent. A wrong root, an unknown child under AllSettings or unreadable
        /// data-file info throws FieldAccessException. A bad stream Version attribute or a failed
        /// stream read ends the loop with a failing ResultTuple instead. pathToConfigFiles is used
        /// only when version 1 data-file info with an MEA array needs its layout loaded.
        /// </summary>
        public static ResultTuple FromXmlString(string xmlString, out StreamSettingsPersistent streamSettingsPersistent, string pathToConfigFiles)
        {
            var xmlReaderSettings = new XmlReaderSettings();
            // Skipping whitespace nodes makes each step land on an element or end tag, which the
            // name checks in the loop rely on.
            xmlReaderSettings.IgnoreWhitespace = true;

            // Starts from the default constructor, so Version and RecorderDataFileSettings are
            // overwritten below and the stream list fills as the elements are read.
            var settingsPersistent = new StreamSettingsPersistent();
            ResultTuple resultTuple;

            using (var reader = XmlReader.Create(new StringReader(xmlString), xmlReaderSettings))
            {
                // MoveToContent skips the XML declaration and stops on the root element.
                reader.MoveToContent();

                if (reader.NodeType != XmlNodeType.Element ||
                    reader.Name != "StreamSettingsPersistent")
                {
                    throw new FieldAccessException("Cannot read " + reader.Name);
                }

                // A Version attribute that isn't an integer makes ReadContentAsInt throw.
                reader.MoveToAttribute(@"Version");
                settingsPersistent.Version = reader.ReadContentAsInt();

                // Read moves from the attribute to the first child, which must be the data-file
                // info element. ReadOuterXml returns that element whole and leaves the reader on
                // the next sibling, AllSettings.
                reader.Read();
                DataFileInfo dataFileInfo;
                DataFileInfo.FromXmlString(reader.ReadOuterXml(), out dataFileInfo);

                // A null result is only logged here. The stream list is still parsed, and the null
                // check after the loop throws.
                if (dataFileInfo == null)
                    Trace.TraceWarning("DataFileInfo could not be read from XML string");

                settingsPersistent.RecorderDataFileSettings = dataFileInfo;

                // Moves inside AllSettings to the first stream element.
                reader.ReadStartElement("AllSettings");

                // The body runs before the condition is tested, so the first child is handled at
                // once. Each stream's Read must leave the reader on the next sibling or on the
                // closing AllSettings tag for the loop to reach its end condition.
                do
                {
                    if ("SampledDataStreamSettings" == reader.Name)
                    {
                        var stream = new SampledDataStreamSettings();
                        // A missing Version attribute is taken as version 1, so settings written
                        // without one still load.
                        string lastVersion = reader.GetAttribute("Version");
                        if (lastVersion == null)
                        {
                            stream.SetVersion(1);
                        }
                        else
                        {
                            int numVersion;
                            if (int.TryParse(lastVersion, out numVersion))
                            {
                                stream.SetVersion(numVersion);
                            }
                            else
                            {
                                // The break leaves the loop with this failing result, and the
                                // stream is not added.
                                resultTuple = ResultTuple.CreateFailTuple("Could not read SampledDataStreamSettings Version attribute");
                                break;
                            }
                        }
                        resultTuple = stream.Read(reader);
                        // A failed read stops the loop without adding this stream. Entries read
                        // earlier stay in the list.
                        if (resultTuple.IsOK() == false) break;

                        // Streams are added in document order, which keeps the list order that
                        // ToXmlString wrote.
                        settingsPersistent.AllSettings.Add(stream);
                    }
                    else if ("StreamSettings" == reader.Name)
                    {
                        // Plain StreamSettings follow the same version and read rules as the
                        // sampled ones.
                        var stream = new StreamSettings();
                        string lastVersion = reader.GetAttribute("Version");
                        if (lastVersion == null)
                        {
                            stream.SetVersion(1);
                        }
                        else
                        {
                            int numVersion;
                            if (int.TryParse(lastVersion, out numVersion))
                            {
                                stream.SetVersion(numVersion);
                            }
                            else
                            {
                                resultTuple = ResultTuple.CreateFailTuple("Could not read StreamSettings Version attribute");
                                break;
                            }
                        }
                        resultTuple = stream.Read(reader);
                        if (resultTuple.IsOK() == false) break;

                        settingsPersistent.AllSettings.Add(stream);
                    }
                    else
                    {
                        // Any other element name aborts with an exception rather than a failing
                        // result.
                        throw new FieldAccessException(
                            "Expected field SampledDataStreamSettings or StreamSettings.");
                    }
                } while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == "AllSettings"));

                // Consumes the closing AllSettings tag.
                reader.ReadEndElement();


                // Missing data-file info surfaces as an exception here. The name in the message is
                // whatever node the reader now sits on.
                if (settingsPersistent.RecorderDataFileSettings == null)
                {
                    throw new FieldAccessException("Cannot read " + reader.Name);
                }
                // Data-file info at version 1 has its multi-well info rebuilt from what the
                // configuration holds. Valid multi-well info has its channel routing recreated
                // from the electrodes. MEA arrays get a layout loaded from the config files or a
                // dummy one. Wireless and Linear arrays get a linear layout sized to all
                // electrodes.
                if (settingsPersistent.RecorderDataFileSettings.Version == 1)
                {
                    if (settingsPersistent.RecorderDataFileSettings.MultiLinearLayoutInfo != null)
                    {
                        var count = settingsPersistent.RecorderDataFileSettings.MultiLinearLayoutInfo.MultiLinear.First().Value.Count;
                    }
                    if (settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration() != null)
                    {
                        // With valid multi-well info, the routing is rebuilt from the stored
                        // electrodes and the multi-linear layout info is attached to it.
                        if (settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().HasValidMultiWellInfo)
                        {
                            settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo.RecreateChannelRoutingFromElectrodes(settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().electrodes);
                            settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo.MultiLinearLayoutInfo = settingsPersistent.RecorderDataFileSettings.MultiLinearLayoutInfo;
                        }
                        else if (settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().ArrayTypeName == "MEA")
                        {
                            // A MultiwellType of 6 loads the layout named "MEA_" plus the
                            // configuration's MeaID from pathToConfigFiles and takes its
                            // multi-well info. Other types get MultiWellInfo.GetDummyInfo sized to
                            // all electrodes, with 0 as its second argument.
                            if (settingsPersistent.RecorderDataFileSettings.MultiwellType == 6)
                            {
                                MeaLayout meaLayout; DataSourceMeaConfiguration.LoadMeaLayoutFromConfigFiles(pathToConfigFiles, "MEA_" + settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MeaID, out meaLayout);
                                settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo = meaLayout.MultiWellInfo;
                            }
                            else
                            {
                                settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo = MultiWellInfo.GetDummyInfo(settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().GetNumberOfAllElectrodes(), 0, settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().ArrayTypeName);
                            }
                        }
                        else if (settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().ArrayTypeName == "Wireless")
                        {
                            // Wireless arrays also receive the multi-linear layout info, while
                            // Linear arrays below get only the linear layout.
                            settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().GetNumberOfAllElectrodes(), "Wireless");
                            settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo.MultiLinearLayoutInfo = settingsPersistent.RecorderDataFileSettings.MultiLinearLayoutInfo;
                        }
                        else if (settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().ArrayTypeName == "Linear")
                        {
                            settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().MultiWellInfo = MultiWellInfo.GetLinearLayoutInfo(settingsPersistent.RecorderDataFileSettings.GetMultiWellConfiguration().GetNumberOfAllElectrodes(), "Linear");
                        }
                    }
                }
                // The out parameter is set only on this path, so a thrown exception leaves the
                // caller without a result. Paths that ended the loop early with break still reach
                // this assignment.
                streamSettingsPersistent = settingsPersistent;
            }
            // On success this is the result of the last stream's Read. After an early break, it is
            // the failure that caused the break.
            return resultTuple;
        }
        #endregion
    }
}
