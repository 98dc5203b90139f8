/*
 * Detects bursts in incoming spike timestamp streams, both per channel and per array ("network"
 * bursts), shows them in the view model and can write tab-separated result files. Stream settings
 * changes copy the channel selection, layout and info stream into the in-port settings, then
 * rebuild the timestamp-ID-to-hardware-ID map and, from it, the detectors. DoContinuousWork moves
 * every detector's clock forward when a newer packet arrives and feeds each packet's timestamps to
 * the matching detectors. The detectors' events then push bursts to the displays, to the network
 * detectors and to a per-channel export buffer. Start goes through resume, which resets the
 * detectors and can open the export files; stop flushes the detectors and appends the remaining
 * results and per-array summaries to those files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using CommonInstruments.CommonBurstAnalyzer.Accessories;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using BranelorDisplayControls.BurstAnalyzerDisplay;
using Branelor.DataStream;
using WelraTra.Helper;
using Branelor.NeuroTools;
using Branelor.NeuroTools.BurstDetectorAlgorithm;
using static Branelor.NeuroTools.NetworkBurstDetectorAlgorithm;
using BranelorDisplayControls.BurstAnalyzerParameterDisplay;
using BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay;
using GalteLio.Parameter;
using Branelor.MeaConfigurations;
using CaldaNor;
using Microsoft.Win32;
using System.IO;
using Branelor.DeviceTools;

namespace CommonInstruments.CommonBurstAnalyzer
{
    public abstract class BurstAnalyzerBase : DataProcessingInstrument, IDataExportInstrument
    {
        /// <summary>
        /// Created once in the constructor; it receives every display update and is also handed to
        /// the ASCII exporter.
        /// </summary>
        protected readonly BurstAnalyzerViewModel burstAnalyzerViewModel;

        /// <summary>
        /// One channel detector per timestamp entity ID. Only entities whose hardware channel is
        /// selected get one, because CreateBurstDetectorsForEverySelectedChannel filters on
        /// timeStampIdToHwId.
        /// </summary>
        protected readonly Dictionary<int, BurstDetector> burstDetectors = new Dictionary<int, BurstDetector>();
        /// <summary>
        /// One network detector per entity GroupID, which the rest of the code uses as the array
        /// index. It is created lazily by the first channel of each group in AddBurstDetector.
        /// </summary>
        protected Dictionary<int, NetworkBurstDetector> networkBurstDetectors = new Dictionary<int, NetworkBurstDetector>();

        /// <summary>
        /// Taken only in writeArrayBurstAnalyzerResults, so that building, appending and clearing
        /// one channel's buffered results happens as a single step.
        /// </summary>
        private readonly object testLock = new object();

        /// <summary>
        /// Start and end of the newest packet seen. long.MinValue makes the first real packet count
        /// as newer, so it always sets the detector clocks.
        /// </summary>
        protected long currentPacketFrom = long.MinValue;
        protected long currentPacketTo = long.MinValue;
        /// <summary>
        /// Finished bursts waiting to be written to file, keyed by hardware channel ID. The
        /// dictionary is replaced on each prepare, and each list is emptied after writing.
        /// </summary>
        private Dictionary<int, List<BurstAnalyzerData>> dictionaryBurstAnalyzerData;
        /// <summary>
        /// Channel burst settings for one array; called with the GroupID of the detector's entity.
        /// </summary>
        protected abstract BurstDetectorSettings GetDetectorSettings(int arrayIndex);
        /// <summary>
        /// Network burst settings for one array; called with the network detector's ID, which is
        /// its GroupID.
        /// </summary>
        protected abstract NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex);
        /// <summary>
        /// Last folder chosen in the manual export dialog. While it is empty, the dialog falls back
        /// to exportDataPath.
        /// </summary>
        private string exportDataDirectory;
        private string exportDataPath;
        /// <summary>
        /// Result file for each array index in the automatic export. Null means no automatic export
        /// in this run; SendResultsToDataBroker and CheckAndExportData both test for null.
        /// </summary>
        private Dictionary<int, string> mapArrayIndexToFilename;
        /// <summary>
        /// Maps timestamp entity IDs to the hardware IDs of selected channels. It decides which
        /// entities get detectors and is passed to the exporter.
        /// </summary>
        private BiDirectionalDictionary<int, long> timeStampIdToHwId;

        public BurstAnalyzerSettings BurstAnalyzerSettings
        {
            // Typed view of the base Settings object; the setter replaces it, as
            // SetSettingsFromXmlString does.
            get => (BurstAnalyzerSettings)Settings;
            private set => Settings = value;
        }

        /// <summary>
        /// Settings must exist before the view model is built, because the display settings and
        /// analyzer parameters are taken from them. The single in-port accepts spike timestamp
        /// streams.
        /// </summary>
        protected BurstAnalyzerBase()
        {
            Settings = new BurstAnalyzerSettings();

            var inPortStreamSettings = new SampledDataStreamSettings(EnStreamType.Timestamps, EnStreamSpecificType.Spike, "Spike Timestamps", true);
            AddDataInPort(inPortStreamSettings);

            burstAnalyzerViewModel = new BurstAnalyzerViewModel(this);
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.SetDisplaySettings(BurstAnalyzerSettings.BurstAnalyzerDisplaySettings);
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(BurstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings, BurstAnalyzerSettings.AnalyzerParameters);
            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.AnalyzerParameters = BurstAnalyzerSettings.AnalyzerParameters;

            exportDataDirectory = null;

        }

        public void SetExportDataPath(string pathToExportFiles)
        {
            exportDataPath = pathToExportFiles;
        }

        public void SetExportFileNameBase(string fileName)
        {
        }

        /// <summary>
        /// Adds the channel detector with Dictionary.Add, which throws on a duplicate ID; the only
        /// caller clears the dictionary first. The network detector for the group is created only
        /// once. Its channel count is the number of selected electrodes on that array, and it is
        /// set only when the in-port already has a layout.
        /// </summary>
        private void AddBurstDetector(InfoTimeStamp info)
        {
            var detector = new BurstDetector(info.ID);
            detector.EvtBurstStart += DetectorOnEvtBurstStart;
            detector.EvtBurstUpdate += DetectorOnEvtBurstUpdate;
            detector.EvtBurstEnd += DetectorOnEvtBurstEnd;
            burstDetectors.Add(info.ID, detector);

            if (!networkBurstDetectors.ContainsKey(info.GroupID))
            {
                var networkBurstDetector = new NetworkBurstDetector(info.GroupID);
                networkBurstDetector.EvtNetworkBurstDetected += NetworkBurstDetectorOnEvtNetworkBurstDetected;
                if (GetInPortStreamSettings() != null)
                {
                    var layout = GetInPortStreamSettings().MeaLayout;
                    if (layout != null)
                    {
                        var channelStateMap = GetInPortStreamSettings().ChannelStateMap;
                        networkBurstDetector.SetNumberOfChannels(GetSelectedChannelsOfArray(channelStateMap, layout, info.GroupID).Count);
                    }
                }
                networkBurstDetectors.Add(info.GroupID, networkBurstDetector);
            }
        }

        /// <summary>
        /// A burst has begun. It is drawn with rememberBurst set and passed to the network detector
        /// of the channel's group, so that cross-channel detection sees it as early as possible.
        /// </summary>
        private void DetectorOnEvtBurstStart(object sender, BurstEventArgs e)
        {
            AddBurstData(e, rememberBurst: true);
            var streamSettings = GetInPortStreamSettings();
            // The entity's GroupID picks the network detector. Entities outside any known group
            // are ignored.
            var groupID = ((InfoBase)((InfoStreamTimeStamp)streamSettings.InfoStream).Entities.GetItem(e.ChannelID)).GroupID;
            if (networkBurstDetectors.ContainsKey(groupID))
            {
                networkBurstDetectors[groupID].CollectBurst(e.ChannelID, e.Burst);
            }
        }

        /// <summary>
        /// Updates only the display. Network detection and export receive a burst at its start and
        /// end, not at each update.
        /// </summary>
        private void DetectorOnEvtBurstUpdate(object sender, BurstEventArgs e)
        {
            AddBurstData(e);
        }

        /// <summary>
        /// A burst has ended. The display and the network detector get its final form, and a result
        /// record keyed by hardware ID goes to the parameter table and, if enabled, to the export
        /// buffer.
        /// </summary>
        private void DetectorOnEvtBurstEnd(object sender, BurstEventArgs e)
        {
            var hwId = GetHwIdFromInfoId(e.ChannelID);
            AddBurstData(e);

            var streamSettings = GetInPortStreamSettings();
            var groupID = ((InfoBase)((InfoStreamTimeStamp)streamSettings.InfoStream).Entities.GetItem(e.ChannelID)).GroupID;
            if (networkBurstDetectors.ContainsKey(groupID))
            {
                networkBurstDetectors[groupID].CollectBurst(e.ChannelID, e.Burst);
            }

            BurstAnalyzerData analyzerData = new BurstAnalyzerData(hwId, e.Burst.Timestamp, e.Burst.Duration, e.Burst.SpikeCount, e.Burst.SpikeFrequency);

            burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.AppendParameterData(analyzerData);

            if (BurstAnalyzerSettings.ExportAnalyzerResults)
            {
                SendResultsToDataBroker(analyzerData);
            }
        }

        /// <summary>
        /// Translates the entity ID to its hardware ID, because the display is keyed by hardware
        /// channel.
        /// </summary>
        private void AddBurstData(BurstEventArgs e, bool rememberBurst = false)
        {
            var hwId = GetHwIdFromInfoId(e.ChannelID);
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendBurstData(hwId, e.Burst.Timestamp, e.Burst.Duration, rememberBurst);
        }

        private void UpdateNetworkBurstDisplays(NetworkBurstEventArgs e)
        {
            burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendNetworkBurstData(e.NetworkBurst.Timestamp, e.NetworkBurst.Duration);
        }

        /// <summary>
        /// e.ID is the group key of the firing network detector. After the burst is shown, the
        /// running totals are read back from that same detector and shown as the aggregated
        /// summary.
        /// </summary>
        private void NetworkBurstDetectorOnEvtNetworkBurstDetected(object sender, NetworkBurstEventArgs e)
        {
            UpdateNetworkBurstDisplays(e);

            // The network burst is stored in the same record type as channel bursts, with the
            // group ID in the hardware ID slot.
            var networkBurstData = new BurstAnalyzerData(e.ID,
                e.NetworkBurst.Timestamp,
                e.NetworkBurst.Duration,
                e.NetworkBurst.SpikeCount,
                e.NetworkBurst.SpikeFrequency);

            burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.AppendParameterData(networkBurstData);

            var burstAggregatedData = new BurstAnalyzerAggregatedData(e.ID, networkBurstDetectors[e.ID].NumberOfSpikes, networkBurstDetectors[e.ID].NumberOfBursts, networkBurstDetectors[e.ID].MeanBurstDuration,
                networkBurstDetectors[e.ID].MeanSpikesInBursts, networkBurstDetectors[e.ID].MeanSpikeRate, networkBurstDetectors[e.ID].MeanInterBurstInterval, networkBurstDetectors[e.ID].PercentageSpikesInBursts);

            burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.SetAggregatedData(burstAggregatedData);
        }

        /// <summary>
        /// Copies the current settings onto the detectors that already exist. It must run after the
        /// detectors are rebuilt and before data flows, which is why resume calls it. Each channel
        /// detector takes the settings of its entity's array.
        /// </summary>
        protected void UpdateDetectorSettings()
        {
            var streamSettings = GetInPortStreamSettings();
            var infoStream = (InfoStreamTimeStamp)streamSettings.InfoStream;
            foreach (var detector in burstDetectors.Values)
            {
                var arrayIndex = ((InfoBase)infoStream.Entities.GetItem(detector.ID)).GroupID;
                var burstDetectorSettings = GetDetectorSettings(arrayIndex);

                detector.MaxIntervalEnd = burstDetectorSettings.MaxIntervalEnd;
                detector.MaxIntervalStart = burstDetectorSettings.MaxIntervalStart;
                detector.MinDuration = burstDetectorSettings.MinDuration;
                detector.MinIntervalBetween = burstDetectorSettings.MinIntervalBetween;
                detector.MinSpikeCount = burstDetectorSettings.MinSpikeCount;
            }
            foreach (var detector in networkBurstDetectors.Values)
            {
                var networkBurstDetectorSettings = GetNetworkBurstDetectorSettings(detector.ID);
                detector.MinChannelsActive = networkBurstDetectorSettings.MinChannelsActive;
                detector.MinSimultaneousChannels = networkBurstDetectorSettings.MinSimultaneousChannels;
                detector.SpikeCountMode = networkBurstDetectorSettings.SpikeCountMode;
                // The network detector's decision delay is derived from the same array's channel
                // burst settings through a static helper, so changing the channel burst limits
                // also changes it.
                var burstDetectorSettings = GetDetectorSettings(detector.ID);
                detector.MaxSpikeBurstDecisionDelay = NetworkBurstDetectorSettings.GetMaxSpikeBurstDecisionDelay(burstDetectorSettings);
            }
        }

        /// <summary>
        /// The passed XML is wrapped in an outer element. Only its first child node is
        /// deserialized.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            var innerSettingsNodeString = XElement.Parse(xmlSettingsNodeString).FirstNode.ToString();
            var resultTuple = BurstAnalyzerSettings.FromXmlString(innerSettingsNodeString, out var settings);
            BurstAnalyzerSettings = settings;
            // Settings older than version 3 always get fresh network parameter display settings.
            // Newer ones get fresh settings only when that part is missing, so later code can rely
            // on it not being null.
            if (BurstAnalyzerSettings.Version < 3)
            {
                BurstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings = new NetworkBurstAnalyzerParameterDisplaySettings();
            }
            else if (BurstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings == null)
            {
                BurstAnalyzerSettings.NetworkBurstAnalyzerParameterDisplaySettings = new NetworkBurstAnalyzerParameterDisplaySettings();
            }

            UserDefinedInstrumentName = BurstAnalyzerSettings.UserDefinedName;
            if (burstAnalyzerViewModel != null)
            {
                burstAnalyzerViewModel.UserDefinedInstrumentName = BurstAnalyzerSettings.UserDefinedName;
                burstAnalyzerViewModel.BurstAnalyzerSettings = BurstAnalyzerSettings;
            }

            return resultTuple;
        }

        /// <summary>
        /// Start and resume share one path. A start is a resume at time 0: displays are cleared,
        /// the detectors reset, settings applied and, if enabled, the export files prepared.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            DoResumeDataProcessing(0);
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Everything except re-enabling the view model needs both in-port settings and a layout.
        /// Without them no detectors are flushed and no files are written.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing()
        {
            var inPortStreamSettings = GetInPortStreamSettings();
            if (inPortStreamSettings != null)
            {
                if (inPortStreamSettings.MeaLayout != null)
                {
                    foreach (var burstDetector in burstDetectors.Values)
                    {
                        // Each detector is moved to the end of the last packet before it is
                        // flushed, so bursts still open at stop are closed against the latest time
                        // seen.
                        burstDetector.SetCurrentTimestamp(currentPacketTo);
                        burstDetector.Flush();
                    }

                    foreach (var networkBurstDetector in networkBurstDetectors.Values)
                    {
                        // Bursts collected since the last packet boundary are analyzed before the
                        // final clock step and flush, the same order DoContinuousWork uses. The
                        // window is currentPacketTo minus currentPacketFrom: for a packet from
                        // 1,000,000 to 1,100,000 it is 100,000. If no packet arrived, both are
                        // long.MinValue and the window is 0.
                        networkBurstDetector.AnalyzeCollectedBursts();
                        networkBurstDetector.SetCurrentTimestamp(currentPacketTo, currentPacketTo - currentPacketFrom);
                        networkBurstDetector.Flush();
                    }

                    // Writes the buffered per-channel lines before the summary blocks below, so in
                    // each file the summaries follow the burst rows.
                    CheckAndExportData();

                    if (BurstAnalyzerSettings.ExportAnalyzerResults)
                    {
                        var converter = CreateBurstAsciiExporter();
                        // Summary blocks go only to arrays that received a file in
                        // PrepareBurstResultExporter. Each block holds the array info, then the
                        // network bursts, then the array bursts, built by the same exporter class
                        // used for manual export.
                        for (int array = 0; array < inPortStreamSettings.MeaLayout.GetNumberOfArrays(); array++)
                        {
                            var selectedChannels = GetSelectedChannelsOfArray(inPortStreamSettings.ChannelStateMap, inPortStreamSettings.MeaLayout, array);
                            if (mapArrayIndexToFilename != null && mapArrayIndexToFilename.TryGetValue(array, out var filename))
                            {
                                var stringBuilder = new StringBuilder();

                                converter.AppendArrayInfoToString(selectedChannels, stringBuilder, new AggregatedBurstExportConfig());
                                converter.AppendNetworkBurstsToString(array, stringBuilder, new BurstExportConfig());
                                converter.AppendArrayBurstsToString(array, stringBuilder, new AggregatedBurstExportConfig());

                                // The second argument opens the file in append mode, which keeps
                                // the header and burst rows already written.
                                using (StreamWriter file = new StreamWriter(filename, true))
                                {
                                    file.Write(stringBuilder.ToString());
                                }
                            }
                        }
                    }
                }
            }

            // Re-enables the view model, which resume disabled while processing.
            burstAnalyzerViewModel.IsEnabled = true;
            return ResultTuple.CreateOkTuple();
        }


        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Disables the view model for the run, then queues the clearing of all three displays
        /// through UIAction. The display time maxima are reset to the argument divided by 1000; on
        /// start that is 0.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            burstAnalyzerViewModel.IsEnabled = false;
            // Clear all data
            UIAction.BeginInvoke(() =>
            {
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearAllData();
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.ClearAllData();
                burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.ClearAllData();

                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.MaxTimestamp = currentTimeStampInNanoSeconds / 1000;
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.MaxTimestamp = currentTimeStampInNanoSeconds / 1000;
            });

            // The detectors and packet bounds are reset even without stream settings, so no state
            // from an earlier run survives.
            ResetDetectors();

            var streamSettings = GetInPortStreamSettings();
            if (streamSettings != null)
            {
                UpdateDetectorSettings();

                // Preparing the export shows a save dialog, so each start or resume with export
                // enabled asks the user for a file.
                if (BurstAnalyzerSettings.ExportAnalyzerResults)
                {
                    PrepareBurstResultExporter();
                }
            }

            return ResultTuple.CreateOkTuple();
        }

        protected void ResetDetectors()
        {
            foreach (var detector in burstDetectors.Values)
            {
                detector.Reset();
            }

            foreach (var networkBurstDetector in networkBurstDetectors.Values)
            {
                networkBurstDetector.Reset();
            }

            currentPacketFrom = long.MinValue;
            currentPacketTo = long.MinValue;
        }

        /// <summary>
        /// Runs once per incoming packet. Packets are ignored when there is no in-port stream or
        /// acquisition is canceled.
        /// </summary>
        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            var portSettings = GetInPortStreamSettings();
            if (portSettings == null)
                return;

            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            // A stop packet carries no timestamps; it only tells the progress handler that this
            // stream has finished.
            if (dataEventArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(GetInPortStreamSettings().StreamID);
                return;
            }

            // Every other packet is treated as a spike timestamp packet for one entity, given by
            // TimeStampID.
            var timestampsData = dataEventArgs as SpikeTimestampsEventArgs;
            var timeStampID = timestampsData.Timestamp.TimeStampID;
            var timestamps = timestampsData.Timestamp.TimeStamps;
            // Empty packets return early and therefore never move the detector clocks.
            if (timestamps.Length == 0)
            {
                return;
            }

            // Packets for different channels of the same time slice share one From value. Only the
            // first packet with a larger From moves the clocks. For example, if two packets both
            // have From 200,000, the first one advances every detector and the second one does
            // not, because 200,000 is not less than 200,000.
            if (currentPacketFrom < timestampsData.Timestamp.From)
            {
                currentPacketFrom = timestampsData.Timestamp.From;
                currentPacketTo = timestampsData.Timestamp.To;

                // Before each network detector's clock moves, it analyzes the bursts collected in
                // the previous slice. The window passed is this packet's length.
                foreach (var networkDetector in networkBurstDetectors.Values)
                {
                    networkDetector.AnalyzeCollectedBursts();
                    networkDetector.SetCurrentTimestamp(currentPacketFrom, timestampsData.Timestamp.To - timestampsData.Timestamp.From);
                }

                foreach (var detector in burstDetectors.Values)
                {
                    detector.SetCurrentTimestamp(currentPacketFrom);
                }
            }

            // The network detector receives every timestamp of its group, including those from
            // entities without a channel detector.
            var groupID = ((InfoBase)((InfoStreamTimeStamp)GetInPortStreamSettings().InfoStream).Entities.GetItem(timeStampID)).GroupID;
            if (networkBurstDetectors.ContainsKey(groupID))
            {
                networkBurstDetectors[groupID].AddTimeStamps(timeStampID, timestamps);
            }

            // Channel detection and spike drawing happen only for entities that have a detector,
            // which means selected channels.
            if (burstDetectors.ContainsKey(timeStampID))
            {
                burstDetectors[timeStampID].AddTimestamps(timestamps);
                DisplaySpikeData(timeStampID, timestamps);
            }

            // The display range grows in steps of 100,000: the last timestamp is rounded down to a
            // multiple of 100,000 by integer division, and one step is added. For example,
            // 1,234,567 becomes 1,200,000 plus 100,000, giving 1,300,000.
            if (burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.MaxTimestamp < timestamps.Last().Timestamp)
            {

                long timeChunkInMicroSeconds = 100000;
                // add extra space to the end to avoid 'hickups' in the display
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.MaxTimestamp = timestamps.Last().Timestamp / timeChunkInMicroSeconds * timeChunkInMicroSeconds + timeChunkInMicroSeconds;
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.MaxTimestamp = timestamps.Last().Timestamp / timeChunkInMicroSeconds * timeChunkInMicroSeconds + timeChunkInMicroSeconds;
            }
        }

        /// <summary>
        /// Skips empty arrays, then forwards the spikes under the entity's hardware ID.
        /// </summary>
        protected void DisplaySpikeData(int timeStampID, TimeStamp[] spikeTimeStamps)
        {
            if (spikeTimeStamps.Length > 0)
            {
                var hwId = GetHwIdFromInfoId(timeStampID);
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.AppendSpikeData(hwId, spikeTimeStamps);
            }
        }

        /// <summary>
        /// Looks up the entity by ID in the info stream's items, takes its first source channel and
        /// returns that channel's ID as the hardware ID.
        /// </summary>
        private int GetHwIdFromInfoId(int id)
        {
            return ((InfoBase)(GetInPortStreamSettings().InfoStream as InfoStreamTimeStamp).Entities.GetItems()[id].SourceChannels.FirstOrDefault().Value).ID;
        }

        /// <summary>
        /// Rebuilds the map from scratch. For each hardware channel marked Selected, every entity
        /// whose first source channel has that hardware ID is added. If there are no in-port
        /// settings or no channel state map, the map stays empty and no detectors are created
        /// afterwards.
        /// </summary>
        private void BuildDictionaryForMappingTimestampToHardwareId()
        {
            timeStampIdToHwId = new BiDirectionalDictionary<int, long>();

            StreamSettings settings = null;
            if (GetInPortStreamSettings() != null)
            {
                settings = GetInPortStreamSettings();
            }

            ChannelStateMap channelStateMap = null;
            if (settings != null)
            {
                channelStateMap = settings.ChannelStateMap;
            }

            if (channelStateMap != null)
            {
                var channelMap = settings.ChannelStateMap.ChannelIDs;
                var itemsDict = (settings.InfoStream as InfoStreamTimeStamp).Entities.GetItems();
                foreach (var channelPair in channelMap)
                {
                    if (channelPair.Value == ChannelStateMap.EnChannelState.Selected)
                    {
                        var hardwareId = channelPair.Key;
                        foreach (var itemPair in itemsDict)
                        {
                            if (hardwareId == ((InfoBase)itemPair.Value.SourceChannels.First().Value).ID)
                            {
                                timeStampIdToHwId.Add(itemPair.Value.ID, hardwareId);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles each kind of upstream stream change. For the cases that create detectors, the
        /// hardware ID map must be rebuilt first, because
        /// CreateBurstDetectorsForEverySelectedChannel filters on it.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            switch (changedAction)
            {
                // A new stream: its selection, array index and info stream are copied, the view is
                // laid out, the detectors are built and the stream is registered with the progress
                // handler.
                case EnStreamSettingsChangedAction.Added:
                    UpdateChannelStateMap(args);
                    UpdateSelectedArrayIndexAndInfoStreamSettings(args);
                    UpdateLayoutAndDetectorsForAllArrays(true);
                    BuildDictionaryForMappingTimestampToHardwareId();
                    CreateBurstDetectorsForEverySelectedChannel();
                    progressHandler.AddStream(args.StreamSettings);
                    burstAnalyzerViewModel.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    break;

                // Like Added, but the layout is also copied, the detectors are built only when a
                // layout exists, and the progress handler is only told whether the stream sends
                // progress.
                case EnStreamSettingsChangedAction.Attached:
                    UpdateChannelStateMap(args);
                    UpdateMeaLayoutForInPortStreamSettings(args);
                    UpdateSelectedArrayIndexAndInfoStreamSettings(args);
                    UpdateLayoutAndDetectorsForAllArrays(true);
                    BuildDictionaryForMappingTimestampToHardwareId();
                    if (args.StreamSettings.MeaLayout != null)
                    {
                        CreateBurstDetectorsForEverySelectedChannel();
                    }
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    burstAnalyzerViewModel.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    break;

                // Only unregisters the stream from progress tracking. The detectors and maps are
                // kept.
                case EnStreamSettingsChangedAction.Removed:
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;

                // Rebuilds the detectors for the new selection and clears the display data of each
                // hardware channel that was deselected.
                case EnStreamSettingsChangedAction.ChannelsSelectionChanged:
                    UpdateChannelStateMap(args);
                    UpdateLayoutAndDetectorsForAllArrays(false);
                    BuildDictionaryForMappingTimestampToHardwareId();
                    CreateBurstDetectorsForEverySelectedChannel();

                    foreach (var hardwareId in args.ChannelChangedActionInfo.SelectedChannelsRemoved)
                    {
                        burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearData(hardwareId);
                    }

                    break;

                case EnStreamSettingsChangedAction.DisplayedNameChanged:
                    UpdateSelectedArrayIndexAndInfoStreamSettings(args);
                    break;
                // Replaces the port's channel state map with a copy of the incoming one instead of
                // merging into the existing map as UpdateChannelStateMap does; then it refreshes
                // everything as Attached does.
                case EnStreamSettingsChangedAction.Changed:
                    // Takes the first in-port setting whose stream GUID matches the changed
                    // stream.
                    var changedPortSettings = Ports.GetDataInPort(EnStreamType.Timestamps).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        changedPortSettings[0].ChannelStateMap = null;
                    }
                    else
                    {
                        changedPortSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        changedPortSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    UpdateMeaLayoutForInPortStreamSettings(args);
                    UpdateSelectedArrayIndexAndInfoStreamSettings(args);
                    UpdateLayoutAndDetectorsForAllArrays(true);
                    BuildDictionaryForMappingTimestampToHardwareId();
                    CreateBurstDetectorsForEverySelectedChannel();
                    burstAnalyzerViewModel.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    break;
                // Only the stored array index and that array's view layout change; no detectors
                // are rebuilt.
                case EnStreamSettingsChangedAction.SelectedArrayIndexChangedFromToolMessage:
                    Ports.GetDataInPort(EnStreamType.Timestamps).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    UpdateLayoutAndDetectorsForOneArray(false, args.StreamSettings.SelectedArrayIndex);
                    burstAnalyzerViewModel.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    break;
                // Changes of the selected array made from the GUI need no handling here.
                case EnStreamSettingsChangedAction.SelectedArrayIndexChangedFromGui:
                default:
                    break;
            }
            // Every change is passed on to the out-port, whichever case ran.
            notifyOutPort = true;
        }

        /// <summary>
        /// Stores the incoming layout on the matching in-port setting, which the detector and
        /// export code read later.
        /// </summary>
        private void UpdateMeaLayoutForInPortStreamSettings(StreamSettingsChangedEventArgs args)
        {
            var portSettings = Ports.GetDataInPort(EnStreamType.Timestamps).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            portSettings[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        /// <summary>
        /// Stores the array index and a copy of the incoming info stream on the matching in-port
        /// setting, so later entity lookups use the current entities.
        /// </summary>
        private void UpdateSelectedArrayIndexAndInfoStreamSettings(StreamSettingsChangedEventArgs e)
        {
            var portSettings = Ports.GetDataInPort(EnStreamType.Timestamps).InPortStreamSettings.FindAll(x => x.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
            portSettings[0].SelectedArrayIndex = e.StreamSettings.SelectedArrayIndex;
            portSettings[0].InfoStream = e.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// Clearing both dictionaries throws away all detector state, including any collected
        /// bursts. The detectors are then recreated for every entity in timeStampIdToHwId.
        /// </summary>
        private void CreateBurstDetectorsForEverySelectedChannel()
        {
            burstDetectors.Clear();
            networkBurstDetectors.Clear();
            var infoItems = ((InfoStreamTimeStamp)GetInPortStreamSettings().InfoStream).Entities.GetItems();
            foreach (var item in infoItems)
            {
                if (!timeStampIdToHwId.ContainsKey(item.Value.ID))
                {
                    continue;
                }
                AddBurstDetector(item.Value);
            }

        }

        /// <summary>
        /// A null incoming map clears the stored one. Otherwise the first incoming map is copied,
        /// and every map, including that first one, is then merged through
        /// GenerateMapWithSelection.
        /// </summary>
        private void UpdateChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            var portSettings = Ports.GetDataInPort(EnStreamType.Timestamps).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
            if (args.StreamSettings.ChannelStateMap == null)
            {
                portSettings[0].ChannelStateMap = null;
                return;
            }

            if (portSettings[0].ChannelStateMap == null)
            {
                portSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }

            portSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
        }

        /// <summary>
        /// Nothing happens until the in-port has a layout. Then the view is laid out for the
        /// selected array, display settings are reapplied, and each existing network detector's
        /// channel count is recounted from the current selection.
        /// </summary>
        private void UpdateLayoutAndDetectorsForAllArrays(bool settingsChanged)
        {
            var streamSettings = GetInPortStreamSettings();

            if (streamSettings == null) return;

            var layout = GetInPortStreamSettings().MeaLayout;
            if (layout != null)
            {
                UpdateLayoutAndDetectorsForOneArray(settingsChanged, streamSettings.SelectedArrayIndex);
                burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.SetDisplaySettings(BurstAnalyzerSettings.BurstAnalyzerDisplaySettings);
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.SetDisplaySettings(BurstAnalyzerSettings.BurstAnalyzerParameterDisplaySettings, BurstAnalyzerSettings.AnalyzerParameters);
                burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.AnalyzerParameters = BurstAnalyzerSettings.AnalyzerParameters;

                foreach (var arrayIndex in networkBurstDetectors.Keys)
                {
                    networkBurstDetectors[arrayIndex].SetNumberOfChannels(GetSelectedChannelsOfArray(streamSettings.ChannelStateMap, layout, arrayIndex).Count);
                }
            }
        }

        /// <summary>
        /// Uses the layout stored on the in-port settings for the given array.
        /// </summary>
        private void UpdateLayoutAndDetectorsForOneArray(bool settingsChanged, int arrayId)
        {
            var portSettings = GetInPortStreamSettings();
            UpdateLayoutAndDetectorsForOneArray(settingsChanged, arrayId, portSettings.MeaLayout);
        }

        private void UpdateLayoutAndDetectorsForOneArray(bool settingsChanged, int arrayId, MeaLayout layout)
        {
            burstAnalyzerViewModel.SetLayout(settingsChanged, arrayId, layout);
        }

        /// <summary>
        /// Only the first stream on the timestamp in-port is ever used. It returns null when none
        /// is attached, which several callers check.
        /// </summary>
        protected StreamSettings GetInPortStreamSettings()
        {
            var inPort = Ports.GetDataInPort(EnStreamType.Timestamps);
            if (inPort.InPortStreamSettings.Count > 0)
            {
                return inPort.InPortStreamSettings[0];
            }

            return null;
        }

        /// <summary>
        /// Handles the view model's manual export request. Without a layout the user is told the
        /// export failed; without stream settings it returns silently.
        /// </summary>
        protected void BurstAnalyzerViewModelOnEvtExportResults(object sender, BurstAnalyzerViewModel.ExportEventArgs e)
        {
            var streamSettings = GetInPortStreamSettings();
            if (streamSettings == null)
            {
                return;
            }
            var layout = streamSettings.MeaLayout;
            if (layout == null)
            {
                MessageBox.Show("Could not export data");
                return;
            }
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = exportDataPath;
            }

            // OverwritePrompt is off because the exporter may add to an existing file rather than
            // replace it.
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Burst Analyzer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory,
                OverwritePrompt = false
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                exportDataDirectory = Path.GetDirectoryName(saveFileDialog.FileName);
                var converter = CreateBurstAsciiExporter();
                // For a multi-linear layout only the selected array is written. Otherwise one
                // WriteToFile call is made per array, all with the same chosen file name.
                if (IsMultiLinearLayout(layout))
                {
                    var channels = GetSelectedChannelsOfArray(streamSettings.ChannelStateMap, layout, streamSettings.SelectedArrayIndex);
                    converter.WriteToFile(saveFileDialog.FileName, channels, layout, streamSettings.SelectedArrayIndex, e.Config);
                    return;
                }

                for (var index = 0; index < streamSettings.MeaLayout.GetNumberOfArrays(); index++)
                {
                    var selectedChannels = GetSelectedChannelsOfArray(streamSettings.ChannelStateMap, layout, index);
                    converter.WriteToFile(saveFileDialog.FileName, selectedChannels, layout, index, e.Config);
                }
            }
        }

        /// <summary>
        /// Gives the exporter the live detector dictionaries, view model and ID map, so it reads
        /// the current results rather than a snapshot.
        /// </summary>
        private BurstAsciiExporter CreateBurstAsciiExporter()
        {
            return new BurstAsciiExporter()
            {
                BurstAnalyzerViewModel = burstAnalyzerViewModel,
                NetworkBurstDetectors = networkBurstDetectors,
                BurstDetectors = burstDetectors,
                TimeStampIdToHwId = timeStampIdToHwId
            };
        }

        private bool IsMultiLinearLayout(MeaLayout layout)
        {
            return layout.MultiWellInfo.MultiLinearLayoutInfo != null;
        }

        /// <summary>
        /// Scans the array's display grid column by column, then row by row. It keeps each
        /// electrode that exists and whose hardware ID is marked Selected, so the result is in
        /// column-major order. Its Count sets the network detectors' channel counts.
        /// </summary>
        private static List<MeaElectrode> GetSelectedChannelsOfArray(ChannelStateMap channelStateMap, MeaLayout layout, int arrayId)
        {
            var selectedChannels = new List<MeaElectrode>();
            for (var column = 0; column < layout.DisplayGridColumns(arrayId); column++)
            {
                for (var row = 0; row < layout.DisplayGridRows(arrayId); row++)
                {
                    var electrode = layout.GetElectrodeFromRowColForArray(row, column, arrayId);
                    if (electrode != null && channelStateMap.ChannelIDs.ContainsKey(electrode.HardwareID) && channelStateMap.ChannelIDs[electrode.HardwareID] == ChannelStateMap.EnChannelState.Selected)
                    {
                        selectedChannels.Add(layout.GetElectrodeFromRowColForArray(row, column, arrayId));
                    }
                }
            }

            return selectedChannels;
        }

        private ParameterDescription GetBurstAnalyzerParameterDescription(object value)
        {
            // Reads the ParameterDescription attribute from the enum field named by the value. It
            // returns null when the field has no such attribute.
            var attributes = (ParameterDescription[])value.GetType().GetField(value.ToString()).GetCustomAttributes(
                    typeof(ParameterDescription), false);
            if (attributes.Length > 0)
            {
                return attributes[0];
            }

            return null;
        }

        /// <summary>
        /// Sets up the automatic export for one run. A fresh buffer is created, the user picks a
        /// base file name, and one result file name per array is derived from it. If the dialog is
        /// cancelled or there is no layout, the map is set to null and no file export happens in
        /// this run.
        /// </summary>
        private void PrepareBurstResultExporter()
        {
            dictionaryBurstAnalyzerData = new Dictionary<int, List<BurstAnalyzerData>>();

            var inPortStreamSettings = GetInPortStreamSettings();

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Burst Analyzer ASCII Export (*.txt)|*.txt",
                InitialDirectory = exportDataPath,
                OverwritePrompt = false
            };
            // The dialog is shown before the layout is checked, so the user is asked even when
            // nothing can be written.
            if (saveFileDialog.ShowDialog() == true && inPortStreamSettings.MeaLayout != null)
            {
                mapArrayIndexToFilename = new Dictionary<int, string>();
                for (var array = 0; array < inPortStreamSettings.MeaLayout.GetNumberOfArrays(); array++)
                {
                    var filename = BurstAsciiExporter.CalculateResultFileName(saveFileDialog.FileName, inPortStreamSettings.MeaLayout, array);
                    // Only a file that is new gets a header. An existing file is kept and later
                    // appended to.
                    var isWritingNewFile = BurstAsciiExporter.IsWritingToNewFile(filename);

                    if (isWritingNewFile)
                    {
                        var stringBuilder = new StringBuilder();

                        string header = "SolneNor Experimenter Burst Analyzer ASCII Export";
                        stringBuilder.AppendLine(header);

                        stringBuilder.AppendLine();

                        // The header row is "Channel", "t", then one export name per
                        // EnBurstAnalyzerParameter value, in enum order. The data rows contain
                        // name, time, duration, spike count and spike frequency, so the columns
                        // line up only if the enum lists exactly those parameters in that order.
                        string headerNames = "Channel\tt\t";
                        foreach (var value in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                        {
                            headerNames += GetBurstAnalyzerParameterDescription(value).NameForExport + "\t";
                        }
                        stringBuilder.AppendLine(headerNames);

                        // The units row leaves the channel column empty, gives t as seconds and
                        // then puts each parameter's unit in brackets.
                        string units = "\t[s]\t";
                        foreach (var value in Enum.GetValues(typeof(EnBurstAnalyzerParameter)))
                        {
                            units += "[" + GetBurstAnalyzerParameterDescription(value).UnitForExport + "]\t";
                        }
                        stringBuilder.AppendLine(units);

                        // Without the append flag the file is overwritten; this happens only for
                        // files judged new.
                        using (StreamWriter file = new StreamWriter(filename))
                        {
                            file.Write(stringBuilder.ToString());
                        }
                    }

                    // Each array gets an entry, whether or not a header was written.
                    mapArrayIndexToFilename.Add(array, filename);
                }

                return;
            }

            mapArrayIndexToFilename = null;
        }

        /// <summary>
        /// Buffers each finished burst per hardware channel. When a channel's list reaches exactly
        /// 100 entries, it is written to its array's file and emptied, so the count starts again at
        /// 0. Entries still buffered are written at stop by CheckAndExportData.
        /// </summary>
        private void SendResultsToDataBroker(BurstAnalyzerData data)
        {
            if (mapArrayIndexToFilename != null)
            {
                if (dictionaryBurstAnalyzerData.ContainsKey(data.Hwid))
                {
                    dictionaryBurstAnalyzerData[data.Hwid].Add(data);
                }
                else
                {
                    dictionaryBurstAnalyzerData.Add(data.Hwid, new List<BurstAnalyzerData>() { data });
                }

                if (dictionaryBurstAnalyzerData[data.Hwid].Count == 100)
                {//every 100 new entries also write to the file

                    // The layout maps the hardware channel to its array, which selects the file.
                    int array = GetInPortStreamSettings().MeaLayout.GetArrayFromHardwareID(data.Hwid);

                    if (mapArrayIndexToFilename.TryGetValue(array, out var filename))
                    {
                        writeArrayBurstAnalyzerResults(data.Hwid, filename);
                    }
                }
            }
        }

        /// <summary>
        /// Called at stop. Every channel with a buffer is written to its array's file; channels
        /// whose array has no file keep their entries.
        /// </summary>
        private void CheckAndExportData()
        {
            if (mapArrayIndexToFilename != null)
            {
                foreach (var keyValuePair in dictionaryBurstAnalyzerData)
                {
                    int array = GetInPortStreamSettings().MeaLayout.GetArrayFromHardwareID(keyValuePair.Key);

                    if (mapArrayIndexToFilename.TryGetValue(array, out var filename))
                    {
                        writeArrayBurstAnalyzerResults(keyValuePair.Key, filename);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one line per buffered burst: electrode name, then the timestamp divided by one
        /// million with five decimals (2,500,000 becomes 2.50000, matching the [s] header).
        /// Duration, spike count and frequency follow, each divided by its attribute's conversion
        /// factor and formatted with its attribute's precision; a precision of 3 gives the format
        /// "F3". The lines are appended to the file and the channel's buffer is cleared.
        /// </summary>
        private void writeArrayBurstAnalyzerResults(int hwId, string filename)
        {
            lock (testLock)
            {
                var stringBuilder = new StringBuilder();
                foreach (var burstAnalyzerResults in dictionaryBurstAnalyzerData[hwId])
                {
                    string contentLine = GetInPortStreamSettings().MeaLayout.GetElectrodeFromHardwareID(hwId).Name + "\t";
                    contentLine = contentLine + (burstAnalyzerResults.Timestamp / 1000000.0).ToString("F5") + "\t";
                    double conversionFactor = GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.Duration).ConversionFactorForExport;

                    contentLine = contentLine + (burstAnalyzerResults.Duration / conversionFactor).ToString("F" + GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.Duration).Precision) + "\t";
                    conversionFactor = GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.SpikeCount).ConversionFactorForExport;
                    contentLine = contentLine + (burstAnalyzerResults.SpikeCount / conversionFactor).ToString("F" + GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.SpikeCount).Precision) + "\t";
                    conversionFactor = GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.SpikeFrequency).ConversionFactorForExport;
                    contentLine = contentLine + (burstAnalyzerResults.SpikeFrequency / conversionFactor).ToString("F" + GetBurstAnalyzerParameterDescription(EnBurstAnalyzerParameter.SpikeFrequency).Precision) + "\t";
                    stringBuilder.AppendLine(contentLine);
                }

                using (StreamWriter file = new StreamWriter(filename,true))
                {
                    file.Write(stringBuilder.ToString());
                }
                // Emptying the list after the write keeps the next batch from repeating these
                // lines.
                dictionaryBurstAnalyzerData[hwId].Clear();
            }
        }
    }
}
