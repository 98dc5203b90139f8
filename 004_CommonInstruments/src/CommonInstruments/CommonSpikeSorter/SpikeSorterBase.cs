/*
 * Abstract base for an instrument that sorts spike cutouts. It reads spike cutout streams from one
 * in-port, assigns each channel's spikes to units, and feeds the sorted segments and cluster
 * feature points to a spike sorter view model. Stream settings events copy the channel state map,
 * layout and info stream into the port's own stream settings. They then rebuild the
 * segment-to-hardware ID map and create a fresh ChannelSpikeSorter for each mapped segment. During
 * processing, each sweep batch goes to SortAndDisplayData, and display updates are queued to the
 * UI with BeginInvoke. The maps must be built by a stream Add or Update before sweeps arrive,
 * because sorting indexes the sorters by segment ID.
 */
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.SpikeSorterDisplay;
using Branelor.NeuroTools;
using Branelor.NeuroTools.Sorting;
using CaldaNor;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CommonInstruments.CommonSpikeSorter
{
    public abstract class SpikeSorterBase : DataProcessingInstrument
    {
        /// <summary>
        /// Static, so every instance shares it, and each constructor call replaces it. After
        /// construction it holds [1, 2, 3, 4, 0], with 0 as the unsorted unit.
        /// </summary>
        protected static List<int> units;
        /// <summary>
        /// Keyed by segment ID (the info stream entity ID), not by hardware channel ID, and rebuilt
        /// whenever SegmentIdToHwId is rebuilt.
        /// </summary>
        protected Dictionary<int, ChannelSpikeSorter> channelSpikeSorter;
        protected SpikeSorterViewModel spikeSorterViewModel;
        private static readonly int numberOfUnits = 4;
        /// <summary>
        /// Holds segments whose source channel is in BACKGROUND state. Segments missing from this
        /// map are skipped during sorting.
        /// </summary>
        protected Dictionary<int, int> SegmentIdToHwId { get; set; }

        /// <summary>
        /// Typed view of the base Settings object; the getter casts, so Settings must hold a
        /// SpikeSorterSettings.
        /// </summary>
        public SpikeSorterSettings SpikeSorterSettings
        {
            get => (SpikeSorterSettings)Settings;
            private set => Settings = value;
        }

        /// <summary>
        /// Settings are assigned first and the in-port is registered before the view model is built
        /// from this instance; the unit display layout is then set up once.
        /// </summary>
        protected SpikeSorterBase()
        {
            Settings = new SpikeSorterSettings();

            InitializeStreams();

            spikeSorterViewModel = new SpikeSorterViewModel(this);

            // With numberOfUnits 4 this yields labels "Unit 1" to "Unit 4". Then 0 is appended as
            // "Unsorted", giving [1, 2, 3, 4, 0].
            units = Enumerable.Range(1, numberOfUnits).ToList();
            var unitsDictionary = new Dictionary<int, string>();
            foreach (var id in units)
                unitsDictionary.Add(id, string.Format("Unit {0}", id));
            units.Add(0);
            unitsDictionary.Add(0, "Unsorted");
            var layout = MeaLayout.GetStandardLinearLayout(unitsDictionary, string.Empty, 1);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetLayout(layout.GetDisplayElectrodeArrayLayout(0));
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetUnits();

            // Stays empty until a stream settings change fills it through
            // InitializeChannelSpikeSorterMap.
            channelSpikeSorter = new Dictionary<int, ChannelSpikeSorter>();
        }

        /// <summary>
        /// Discards all existing sorters and their learned state, then creates one new sorter per
        /// segment ID currently in SegmentIdToHwId.
        /// </summary>
        private void InitializeChannelSpikeSorterMap()
        {
            channelSpikeSorter.Clear();

            foreach (KeyValuePair<int, int> entry in SegmentIdToHwId)
            {
                channelSpikeSorter[entry.Key] = new ChannelSpikeSorter();
            }
        }

        /// <summary>
        /// Resets the existing sorters in place. It relies on channelSpikeSorter holding an entry
        /// for every key of SegmentIdToHwId, which is true after InitializeChannelSpikeSorterMap.
        /// </summary>
        private void ClearChannelSpikeSorterMap()
        {
            foreach (KeyValuePair<int, int> entry in SegmentIdToHwId)
            {
                channelSpikeSorter[entry.Key].Reset();
            }
        }

        #region Handling of settings
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            // Parses the string, takes the root's first child node as the settings XML, and keeps
            // the FromXmlString result to return.
            var result = SpikeSorterSettings.FromXmlString(XElement.Parse(xmlSettingsNodeString).FirstNode.ToString(), out var settings);
            // The parsed settings are applied whatever the parse result says, and the display
            // settings and instrument name are then taken from them.
            SpikeSorterSettings = settings;
            var spikeSorterDisplayViewModel = spikeSorterViewModel.spikeSorterDisplayViewModel;
            spikeSorterDisplayViewModel.SpikeSorterDisplaySettings = settings.SpikeSorterDisplaySettings;
            UserDefinedInstrumentName = SpikeSorterSettings.UserDefinedName;

            return result;
        }
        #endregion

        /// <summary>
        /// Rebuilds the map from scratch. If no stream is connected or it has no channel state map,
        /// the map is left empty and no segment will be sorted.
        /// </summary>
        private void CreateSegmentIdToHwIdMap()
        {
            SegmentIdToHwId = new Dictionary<int, int>();
            var inPortSetting = GetInPortStreamSettings();
            var stateMap = inPortSetting?.ChannelStateMap?.ChannelIDs;
            if (stateMap == null)
                return;
            var info = inPortSetting?.InfoStream as InfoStreamSegment;
            var infoSegs = info?.Entities.GetItems();

            foreach (var ch in stateMap)
            {
                // Only channels in BACKGROUND state are matched to segments.
                if (ch.Value == ChannelStateMap.EnChannelState.BACKGROUND)
                {
                    var hwId = ch.Key;
                    foreach (var infoSeg in infoSegs)
                    {
                        // A segment belongs to a channel when its first source channel's ID equals
                        // the hardware ID. For example, channel 12 in BACKGROUND state with
                        // segment 7 sourced from channel 12 adds 7 → 12.
                        if (hwId == infoSeg.Value.SourceChannels.First().Value.ID)
                        {
                            SegmentIdToHwId.Add(infoSeg.Value.ID, hwId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the overview and cluster overview the new layout and the shared units list, clears
        /// both zoom views, sets the overlay duration from the time range setting, and resets the
        /// focused channel.
        /// </summary>
        protected void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            var dataInPorts = Ports.GetDataInPorts();
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel.SetLayout(displayLayout);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel.SetUnits(units);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel.ClearData();
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterOverviewDisplayViewModel.SetLayout(displayLayout);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterOverviewDisplayViewModel.SetUnits(units);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterClusterZoomDisplayViewModel.ClearData();
            spikeSorterViewModel.spikeSorterDisplayViewModel.OverlayDuration = SpikeSorterSettings.SpikeSorterDisplaySettings.TimeRangeInterval.ActualValueInMicroSeconds;
            spikeSorterViewModel.spikeSorterDisplayViewModel.ResetFocusedChannel();
        }

        protected void InitializeStreams()
        {
            // Spike cutout stream settings with an empty segment info stream; this is the only
            // in-port, and later code finds it by the SPIKE_CUT_OUT type.
            var sampledDataStreamSettings = new SampledDataStreamSettings(EnStreamType.SPIKE_CUT_OUT, EnStreamSpecificType.DataSpikeContainerDescriptor, "Spike Cutouts", true);
            sampledDataStreamSettings.InfoStream = new Branelor.DataStream.InfoStreamSegment();

            AddDataInPort(sampledDataStreamSettings);
        }

        /// <summary>
        /// Returns the first connected stream on the spike cutout port, or null when none is
        /// connected. Processing methods use null to skip work.
        /// </summary>
        protected StreamSettings GetInPortStreamSettings()
        {
            var streamSettings = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT);
            if (!streamSettings.InPortStreamSettings.Any())
            {
                return null;
            }
            return streamSettings.InPortStreamSettings.First();
        }

        #region Stream Settings Changed
        /// <summary>
        /// Updates the ChannelStateMap of the given settings
        /// </summary>
        /// <param name="args">A <see cref="StreamSettingsChangedEventArgs"/> object with the new ChannelStateMap.</param>
        /// <remarks>If no new ChannelStateMap is provided the one in our settings is set to null.</remarks> 
        private void UpdateChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            // Finds the port's stored settings for the stream with the same GUID. Indexing [0]
            // requires that stream to be connected already.
            var stream = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            if (args.StreamSettings.ChannelStateMap == null)
            {
                stream[0].ChannelStateMap = null;
                return;
            }
            // Only the first time is the incoming map copied in. GenerateMapWithSelection is then
            // called with the incoming map whether the stored map was just copied or already
            // existed.
            if (stream[0].ChannelStateMap == null)
            {
                stream[0].ChannelStateMap = (ChannelStateMap)args.StreamSettings.ChannelStateMap.Copy();
            }
            stream[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
        }

        /// <summary>
        /// Sets the LayoutModel of the given settings
        /// </summary>
        /// <param name="args">A StreamSettingsChangedEventArgs object with the new MeaLayout.</param>
        protected void SetLayout(StreamSettingsChangedEventArgs args)
        {
            // Acts only when a stream is connected and has a layout, and reuses the array index
            // already stored on that stream.
            if (GetInPortStreamSettings() != null)
            {
               if (GetInPortStreamSettings().MeaLayout != null)
               {
                    var sampledStreamSettingsArgs = (SampledDataStreamSettings)GetInPortStreamSettings();
                    SetSelectedElectrodeArray(args, sampledStreamSettingsArgs.SelectedArrayIndex);
                }
            }
        }

        /// <summary>
        /// The display title uses the stored SelectedArrayIndex while the layout uses arrayIndex.
        /// ArrayChanged stores the new index before calling this, so both refer to the same array.
        /// </summary>
        public void SetSelectedElectrodeArray(StreamSettingsChangedEventArgs args, int arrayIndex)
        {
            var sampledStreamSettingsArgs = (SampledDataStreamSettings)GetInPortStreamSettings();
            int NumberOfArrays = sampledStreamSettingsArgs.MeaLayout.GetNumberOfArrays();
            // With one array the title is just MeaName. With several arrays the array's name,
            // looked up from its index, is appended after a space.
            string arrayName = NumberOfArrays > 1
              ? $"{sampledStreamSettingsArgs.MeaLayout.MeaName} {sampledStreamSettingsArgs.MeaLayout.GetArrayNameFromArrayIndex(sampledStreamSettingsArgs.SelectedArrayIndex)}"
              : sampledStreamSettingsArgs.MeaLayout.MeaName;
            UpdateDisplayLayoutTo(sampledStreamSettingsArgs.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), arrayName);

            // Refreshes the cutout pre/post intervals from the event, then reapplies the voltage
            // ranges from the current display settings.
            UpdateAndSetPreAndPostInterval(args);
            SetDisplayValues();
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            spikeSorterViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }
        #endregion

        #region DataProcessing
        /// <summary>
        /// Starting reuses the resume path with timestamp 0, which clears the displays and resets
        /// every channel sorter when a stream is connected.
        /// </summary>
        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            var sampledDataIn = GetInPortStreamSettings();
            if (sampledDataIn != null)
            {
                DoResumeDataProcessing(0);
            }
            
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Stopping needs no cleanup here; display and sorter state remain until the next start or
        /// resume.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {           
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Resetting the sorters means templates are learned again from the next 50 spikes of each
        /// channel.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            var sampledDataIn = GetInPortStreamSettings();
            if (sampledDataIn != null)
            {
                ClearDisplayData();
                ClearChannelSpikeSorterMap();
            }

            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            var sampledDataIn = GetInPortStreamSettings();
            // Data is ignored while no stream is connected or after acquisition is cancelled.
            if (sampledDataIn == null || IsDataAcquisitionCanceled)
            {
                return;
            }
            // A stop packet only marks the stream finished for progress reporting and carries no
            // spikes to sort.
            if (dataEventArgs is StopPacketEventsArgs)
            {
                progressHandler.SetStreamFinished(GetInPortStreamSettings().StreamID);
                return;
            }
            var sweep = dataEventArgs as DataSweepsEventArgs;
            SortAndDisplayData(sweep);            
        }

        protected void SortAndDisplayData(DataSweepsEventArgs dataSweepsEventArgs)
        {
            // Keyed by hardware ID. A true value means no spikes arrived for that channel in this
            // batch, so it still needs an empty update.
            Dictionary<int, bool> streamsCheckedForSweeps = new Dictionary<int, bool>(SegmentIdToHwId.Count);
            foreach (var hwId in SegmentIdToHwId.Values)
                streamsCheckedForSweeps.Add(hwId, true);

            foreach (var spikeSweeps in dataSweepsEventArgs.Sweeps)
            {
                // Empty sweep lists are skipped, so their channel keeps its true flag.
                if (!spikeSweeps.Value.Any())
                    continue;

                // The whole list is keyed by the segment ID of its first entry, so every entry in
                // one list is treated as the same segment.
                int streamKey = spikeSweeps.Value.First().SegmentID;
                int hwid;
                // Segments without a mapped BACKGROUND channel are dropped, so they also get no
                // display update.
                if (!SegmentIdToHwId.TryGetValue(streamKey, out hwid))
                    continue;
                streamsCheckedForSweeps[hwid] = false;

                //Spikesorting
                List<DataSegment<int>> sortedSegmentList = new List<DataSegment<int>>(spikeSweeps.Value.Count);
                List<ClusterData> clusterData = new List<ClusterData>(spikeSweeps.Value.Count);
                foreach (var dataSegment in spikeSweeps.Value)
                {
                    // 0 marks the spike as unsorted while the channel is still learning.
                    var unit = 0;
                    var spikeToSort = new Spike { Cutout = dataSegment.Segments.First().Value, Timestamp = dataSegment.TimeStamp };
                    // Learning phase: the first 50 spikes are only collected. Adding the 50th
                    // calls Sort(4). From spike 51 on, spikes are matched to templates. Batches in
                    // the learning phase produce segments but no cluster points.
                    if (channelSpikeSorter[streamKey].NumberOfSpikes < 50)
                    {
                        channelSpikeSorter[streamKey].AddSpike(spikeToSort);
                        if (channelSpikeSorter[streamKey].NumberOfSpikes == 50)
                        {
                            channelSpikeSorter[streamKey].Sort(4);
                        }
                    }
                    else
                    {
                        // The +1 keeps matched units off 0, which the constructor labels Unsorted.
                        // A matcher result of 0 becomes Unit 1.
                        unit = channelSpikeSorter[streamKey].GetUnitByTemplateMatching(spikeToSort) + 1;
                        // The first three feature coordinates become the cluster point's axes, and
                        // the point's timestamp carries the assigned unit.
                        double[] features = channelSpikeSorter[streamKey].GetFeatureCoordinates(spikeToSort, 3);
                        clusterData.Add(new ClusterData(features[0], features[1], features[2], new TimeStamp(dataSegment.TimeStamp, unit)));
                    }
                    // Each cutout is re-emitted unchanged except that the unit is attached, so
                    // learning-phase spikes go out with unit 0.
                    sortedSegmentList.Add(new DataSegment<int>(dataSegment.SegmentID, dataSegment.TimeStamp, dataSegment.Last, dataSegment.Segments, unit));
                }
                // hwid and both lists are created inside the loop, so each queued UI action
                // captures values for its own sweep.
                WelraTra.Helper.UIAction.BeginInvoke(() => {
                    spikeSorterViewModel.spikeSorterDisplayViewModel.AddSegmentData(hwid, sortedSegmentList, dataSweepsEventArgs.To);
                    spikeSorterViewModel.spikeSorterDisplayViewModel.AddClusterData(hwid, clusterData, dataSweepsEventArgs.To);
                });
            }

            //for streams with no sweeps
            foreach (var hwid in streamsCheckedForSweeps.Keys)
            {
                // Channels with no spikes in this batch still receive empty lists stamped with the
                // batch's To time, so every mapped channel gets an update per batch.
                if (streamsCheckedForSweeps[hwid])
                {
                    WelraTra.Helper.UIAction.BeginInvoke(() => {
                        spikeSorterViewModel.spikeSorterDisplayViewModel.AddSegmentData(hwid, new List<DataSegment<int>>(), dataSweepsEventArgs.To);
                        spikeSorterViewModel.spikeSorterDisplayViewModel.AddClusterData(hwid, new List<ClusterData>(), dataSweepsEventArgs.To);
                    });
                }
            }
        }

        protected void ClearDisplayData()
        {
            spikeSorterViewModel.spikeSorterDisplayViewModel.ClearAllData();
        }
        #endregion

        /// <summary>
        /// In the rebuilding cases the stored state map, info stream and layout are updated first,
        /// because CreateSegmentIdToHwIdMap reads them from the stored stream settings.
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.Add:
                    UpdateChannelStateMap(args);
                    UpdateInfoStream(args);
                    SetLayout(args);
                    // The ID map must be rebuilt before the sorter map, since
                    // InitializeChannelSpikeSorterMap iterates its keys.
                    CreateSegmentIdToHwIdMap();
                    InitializeChannelSpikeSorterMap();
                    UpdatePhysicalUnit(args);
                    progressHandler.AddStream(args.StreamSettings);
                    break;
                case EnStreamSettingsChangedAction.Remove:
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;
                case EnStreamSettingsChangedAction.Update:
                    // Update differs from Add in also copying the MeaLayout and in refreshing the
                    // progress flag instead of registering the stream.
                    UpdateChannelStateMap(args);
                    UpdateMeaLayout(args);
                    UpdateInfoStream(args);
                    SetLayout(args);
                    CreateSegmentIdToHwIdMap();
                    InitializeChannelSpikeSorterMap();
                    UpdatePhysicalUnit(args);
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                case EnStreamSettingsChangedAction.ChannelStateMapUpdated:
                    // Unlike UpdateChannelStateMap, this always replaces the stored map with a
                    // fresh copy before calling GenerateMapWithSelection.
                    var inPortStreams = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        inPortStreams[0].ChannelStateMap = null;
                    }
                    else
                    {
                        inPortStreams[0].ChannelStateMap = (ChannelStateMap)args.StreamSettings.ChannelStateMap.Copy();
                        inPortStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    UpdateMeaLayout(args);
                    UpdateInfoStream(args);
                    SetLayout(args);
                    CreateSegmentIdToHwIdMap();
                    InitializeChannelSpikeSorterMap();
                    break;
                // Rebuilding is needed here because BACKGROUND state decides which segments are
                // mapped and sorted. All sorters restart learning.
                case EnStreamSettingsChangedAction.BackgroundUpdated:
                    UpdateChannelStateMap(args);
                    SetLayout(args);
                    CreateSegmentIdToHwIdMap();
                    InitializeChannelSpikeSorterMap();
                    break;
                // Only the physical unit and info stream change; the maps and sorters are kept.
                case EnStreamSettingsChangedAction.PhysicalUnitChanged:
                    UpdateInfoStream(args);
                    UpdatePhysicalUnit(args);
                    break;
                case EnStreamSettingsChangedAction.InfoStreamUpdated:
                    UpdateAndSetPreAndPostInterval(args);
                    break;
                // Stores the new array index on the port's stream first, so
                // SetSelectedElectrodeArray reads the same index for the title.
                case EnStreamSettingsChangedAction.ArrayChanged:
                    var stream = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                    stream[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    SetSelectedElectrodeArray(args, args.StreamSettings.SelectedArrayIndex);
                    break;
                // These actions need no handling by the sorter.
                case EnStreamSettingsChangedAction.BackgroundColourUpdated:
                case EnStreamSettingsChangedAction.BackgroundReset:
                case EnStreamSettingsChangedAction.NameUpdate:
                case EnStreamSettingsChangedAction.ScalingInfoUpdated:
                case EnStreamSettingsChangedAction.ElectrodeDataUpdated:
                case EnStreamSettingsChangedAction.SourceStreamStoppedinReadMode:
                default:
                    break;
            }

            // Downstream ports are notified for every action, including ignored ones.
            notifyOutPort = true;
        }

        /// <summary>
        /// Only the first info entity is read. Nothing changes when the info stream is not segment
        /// info or has no entities.
        /// </summary>
        private void UpdateAndSetPreAndPostInterval(StreamSettingsChangedEventArgs e)
        {
            var info = e.StreamSettings?.InfoStream as InfoStreamSegment;
            if (info?.Entities.Any() == true)
            {
                // Divided by 1,000,000; for example, a PreInterval of 1000 gives 0.001.
                double preInterval = (double)(info.Entities.First().PreInterval / 1000000d);
                double postInterval = (double)(info.Entities.First().PostInterval / 1000000d);
                spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel.SetPreAndPostInterval(preInterval, postInterval);
                spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel.SetPreAndPostInterval(preInterval, postInterval);
                spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetPreAndPostInterval(preInterval, postInterval);
            }
        }

        /// <summary>
        /// Each view gets a symmetric range from the resolution setting; a value of 100 gives -100
        /// to 100.
        /// </summary>
        private void SetDisplayValues()
        {
            var spikeSorterOverviewDisplayViewModel = spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterOverviewDisplayViewModel;
            var negativeVoltageResolution = -SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt;
            var positiveVoltageResolution = SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt;
            spikeSorterOverviewDisplayViewModel.SetVoltageRange(negativeVoltageResolution, positiveVoltageResolution);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterZoomDisplayViewModel.VoltageRange.SetMinMax(-SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt, SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt);
            spikeSorterViewModel.spikeSorterDisplayViewModel.SpikeSorterUnitsDisplayViewModel.SetVoltageRange(-SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt, SpikeSorterSettings.SpikeSorterDisplaySettings.VoltageResolutionInterval.ActualValueInMicroVolt);
        }


        /// <summary>
        /// Skipped when the incoming stream has no physical unit handler. The cast requires sampled
        /// stream settings.
        /// </summary>
        private void UpdatePhysicalUnit(StreamSettingsChangedEventArgs e)
        {
            PhysicalUnitInfoHandler physicalUnitInfoHandler = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
            if (physicalUnitInfoHandler != null)
            {
                spikeSorterViewModel.spikeSorterDisplayViewModel.ElectrodeSampleRate = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetSampleRate();
                // The conversion factor is scaled down by 1,000,000 in decimal; a factor of 50
                // gives 0.00005.
                spikeSorterViewModel.spikeSorterDisplayViewModel.ElectrodeAdcStepFactor = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler.GetConversionFactor() / 1000000m;
            }
        }


        #region Implementation
        /// <summary>
        /// Replaces the stored layout with the incoming layout object itself, not a copy, unlike
        /// UpdateInfoStream's info stream.
        /// </summary>
        private void UpdateMeaLayout(StreamSettingsChangedEventArgs e)
        {            
            var stream = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
            stream[0].MeaLayout = e.StreamSettings.MeaLayout;
        }

        /// <summary>
        /// Copies the handler reference and array index, and stores a copy of the info stream,
        /// which CreateSegmentIdToHwIdMap later reads.
        /// </summary>
        private void UpdateInfoStream(StreamSettingsChangedEventArgs e)
        {
            var stream = Ports.GetDataInPort(EnStreamType.SPIKE_CUT_OUT).InPortStreamSettings.FindAll(s => s.StreamID.Guid.Equals(e.StreamSettings.StreamID.Guid));
            ((SampledDataStreamSettings)stream[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)e.StreamSettings).PhysicalUnitInfoHandler;
            stream[0].SelectedArrayIndex = e.StreamSettings.SelectedArrayIndex;
            stream[0].InfoStream = (InfoStreamBase)e.StreamSettings.InfoStream.Copy();
        }
        #endregion
    }
}
