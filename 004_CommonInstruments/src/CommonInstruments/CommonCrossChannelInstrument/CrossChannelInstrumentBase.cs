/*
 * Base for an instrument that takes a sampled voltage stream on one input port and publishes a
 * cross-channel stream on one output port, keeping one cross-channel operation per electrode array
 * in a dictionary keyed by serial number. The view model's SelectedArray decides which entry
 * CurrentCrossChannelOperation reads and writes, and SyncVm and SetSelectedElectrodeArray copy the
 * view model's operation settings into that dictionary and into the persisted
 * CrossChannelInstrumentSettings. When input stream settings change, the SetInPort methods update
 * the matching stored input settings. WriteSettingsToOutPort and ChangeOutputLayoutSettings then
 * build the output layout and channel map by asking each stored operation for the output layout of
 * its own array, merging the results and rebuilding the output info channels. InitializeStreams
 * must run before the rest, since it creates the ports, the output settings object and the
 * dictionary that every other method uses.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using BranelorDisplayControls.Common;
using WelraTra.Helper;
using Branelor.MeaConfigurations;
using NorneMex.Core.Ports;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;

namespace CommonInstruments.CommonCrossChannelInstrument
{
    /// <summary>
    /// Subclasses supply three things: the mapping from array index to serial number, the reverse
    /// mapping, and the lookup of the operation for an array. Every other method here builds on
    /// those three.
    /// </summary>
    public abstract class CrossChannelInstrumentBase : DataProcessingInstrument
    {
        /// <summary>
        /// Keys come from GetSerialNumber. The dictionary is created in InitializeStreams and
        /// emptied by Reset. CreateOutputLayout builds nothing while it has no entries.
        /// </summary>
        protected Dictionary<string, CrossChannelOperationType> crossChannelOperationsPerArray;

        /// <summary>
        /// Settings of the single output port. ChangeOutputLayoutSettings installs this object on
        /// the port, and both info-building methods rebuild its info stream entities.
        /// </summary>
        protected SampledDataStreamSettings crossChannelStreamSettings;
        protected CrossChannelInstrumentViewModelBase crossChannelInstrumentViewModel;

        /// <summary>
        /// The getter casts the base Settings, so Settings must hold a
        /// CrossChannelInstrumentSettings or the cast throws.
        /// </summary>
        public CrossChannelInstrumentSettings CrossChannelInstrumentSettings
        {
            get { return (CrossChannelInstrumentSettings) Settings; }
            set { Settings = value; }
        }

        /// <summary>
        /// The getter asks the subclass for the operation of the view model's selected array. The
        /// setter stores the operation and its Settings under the same serial number in both
        /// dictionaries, which keeps them aligned. While the dictionary is empty the setter ignores
        /// the assignment, so first entries come from SetSelectedElectrodeArray, which indexes the
        /// dictionary directly.
        /// </summary>
        public CrossChannelOperationType CurrentCrossChannelOperation
        {
            get { return GetCrossChannelOperationSettings(crossChannelInstrumentViewModel.SelectedArray); }
            set
            {
                if (crossChannelOperationsPerArray.Any())
                {
                    var serialNumber = GetSerialNumber(crossChannelInstrumentViewModel.SelectedArray);
                    crossChannelOperationsPerArray[serialNumber] = value;
                    CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber] = crossChannelOperationsPerArray[serialNumber].Settings;
                }
            }
        }

        /// <summary>
        /// Returns the operation stored or defined for the array at the given index;
        /// SetSelectedElectrodeArray and the CurrentCrossChannelOperation getter rely on it.
        /// </summary>
        protected abstract CrossChannelOperationType GetCrossChannelOperationSettings(int arrayIndex);

        /// <summary>
        /// Serial number used as the dictionary key for an array index. SyncVm treats a null result
        /// as "nothing to update".
        /// </summary>
        protected abstract string GetSerialNumber(int arrayIndex);

        /// <summary>
        /// Reverse of GetSerialNumber; CreateOutputLayout uses it to find which array of the input
        /// layout an operation belongs to.
        /// </summary>
        protected abstract int GetArrayIndex(string serialNumber);

        /// <summary>
        /// When false, SyncVm does nothing, so view model edits are not copied back into the
        /// per-array operations.
        /// </summary>
        protected bool enableSyncVm = true;

        /// <summary>
        /// Pulls the view model's current operation settings into the entry for the view model's
        /// selected array and into the persisted settings.
        /// </summary>
        public void SyncVm()
        {
            //when loading protocol, PVM itself doesn't have information about selected array.
            //just take the info about selected array from crossChannelInstrumentViewModel.SelectedArray
            if (enableSyncVm)
            {
                var serialNumber = GetSerialNumber(crossChannelInstrumentViewModel.SelectedArray);
                // No serial number for the selected array means there is no key to write under, so
                // nothing is copied.
                if (serialNumber == null)
                {
                    return;
                }

                // Because of short-circuiting, the getter is only consulted when the key exists. A
                // missing entry or a changed operation type needs a new operation object from the
                // factory. A matching type only needs fresh settings.
                if (!crossChannelOperationsPerArray.ContainsKey(serialNumber) || CurrentCrossChannelOperation.Type != crossChannelInstrumentViewModel.CurrentCrossChannelOperationViewModel.Settings.Type)
                {
                    // Goes through the property setter, which also updates the persisted per-array
                    // settings, but only when the dictionary already has entries.
                    CurrentCrossChannelOperation = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(crossChannelInstrumentViewModel.CurrentCrossChannelOperationViewModel.Settings.GetDeepCopy());
                }
                else
                {
                    // The view model's settings are passed through GetDeepCopy instead of being
                    // handed over directly.
                    CurrentCrossChannelOperation.Settings = crossChannelInstrumentViewModel.CurrentCrossChannelOperationViewModel.Settings.GetDeepCopy();

                    // This branch bypasses the property setter, so the persisted settings entry is
                    // updated by hand to match the new Settings.
                    CrossChannelInstrumentSettings.CrossChannelOperationSettingsPerArray[serialNumber] = crossChannelOperationsPerArray[serialNumber].Settings;
                }
            }
        }

        protected void InitializeStreams()
        {
            // One sampled voltage input port named "Raw Data".
            AddDataInPort(new StreamSettings(EnStreamType.Sampled, EnStreamSpecificType.Sampled_Voltage, "Raw Data", true) { InfoStream = new InfoStreamAnalog() });

            // The output starts with DoesNotSendProgress set. MakeInfoFromChannelStateMap clears
            // it once at least one input channel is selected.
            crossChannelStreamSettings = new SampledDataStreamSettings(EnStreamType.Sampled, EnStreamSpecificType.Sampled_XC, "Cross-Channel Data", true) { InfoStream = new InfoStreamAnalog(), DoesNotSendProgress = true };
            AddDataOutPort(crossChannelStreamSettings);

            // Created after the ports, so the dictionary starts empty and CreateOutputLayout
            // returns nulls until operations are stored.
            crossChannelOperationsPerArray = new Dictionary<string, CrossChannelOperationType>();
        }

        /// <summary>
        /// Returns the first settings on the sampled input port, or null when nothing is connected.
        /// Callers cast the result to SampledDataStreamSettings.
        /// </summary>
        protected StreamSettings GetInPortStreamSettings()
        {
            DataInPort inPort = Ports.GetDataInPort(EnStreamType.Sampled);
            if (inPort.InPortStreamSettings.Count > 0)
            {
                return inPort.InPortStreamSettings[0];
            }
            return null;
        }

        /// <summary>
        /// Does nothing when there is no input settings or no layout. Otherwise it reselects the
        /// array index recorded in the input settings, which refreshes the view model for that
        /// array.
        /// </summary>
        protected void SetLayout(bool initCrossChannelOperations)
        {
            if (GetInPortStreamSettings() == null)
            {
                return;
            }
            if (GetInPortStreamSettings().MeaLayout != null)
            {
                var streamSettings = (SampledDataStreamSettings) GetInPortStreamSettings();
                SetSelectedElectrodeArray(streamSettings.SelectedArrayIndex);
            }
        }

        /// <summary>
        /// Builds one list per array of (hardware ID, electrode name) pairs, in the order
        /// GetHardwareIDsForArray returns them. For example, a layout with two arrays of 16
        /// channels each gives two lists of 16.
        /// </summary>
        protected static List<List<ChannelIdentifier>> GetAllChannelsFromLayout(MeaLayout layout)
        {
            var temp = new List<List<ChannelIdentifier>>();
            for (var arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
            {
                var tempArray = new List<ChannelIdentifier>();
                foreach (int hwIndex in layout.GetHardwareIDsForArray(arrayIndex))
                {
                    var electrode = layout.GetElectrodeFromHardwareID(hwIndex);
                    tempArray.Add(new ChannelIdentifier(hwIndex, electrode.Name));
                }
                temp.Add(tempArray);
            }
            return temp;
        }

        /// <summary>
        /// Returns selection to array 0 and drops every stored operation. Afterwards
        /// CreateOutputLayout returns nulls and the CurrentCrossChannelOperation setter ignores
        /// writes until an entry is added again.
        /// </summary>
        protected void Reset()
        {
            crossChannelInstrumentViewModel.SelectedArray = 0;
            crossChannelOperationsPerArray.Clear();
        }

        protected void ResetLayout()
        {
            crossChannelInstrumentViewModel.ResetLayout();
        }

        /// <summary>
        /// Requires input settings with a MeaLayout, because the result is cast and dereferenced
        /// without a null check. It computes a display name, stores the outgoing array's operation,
        /// loads the new array's operation into the view model and pushes the channel layouts.
        /// </summary>
        public void SetSelectedElectrodeArray(int arrayIndex, bool daqRunning = false)
        {
            var streamSettings = (SampledDataStreamSettings) GetInPortStreamSettings();

            // The name is built from the input settings' SelectedArrayIndex, while the layouts
            // below use the arrayIndex argument. Multiwell layouts use the serial number list,
            // layouts with several arrays use the MEA name plus the array name, and single-array
            // layouts use the MEA name alone.
            string arrayName;
            if (streamSettings.MeaLayout.IsW2100Multiwell)
            {
                arrayName = streamSettings.MeaLayout.GetMultiLinearLayoutInfo().GetSerialNumbers()[streamSettings.SelectedArrayIndex];
            }
            else
            {
                if (streamSettings.MeaLayout.GetNumberOfArrays() > 1)
                {
                    arrayName = streamSettings.MeaLayout.MeaName + " " + streamSettings.MeaLayout.GetArrayNameFromArrayIndex(streamSettings.SelectedArrayIndex);
                }
                else
                {
                    arrayName = streamSettings.MeaLayout.MeaName;
                }
            }

            // During acquisition both layouts are posted with BeginInvoke, so they run later on
            // the UI thread. The output part reads crossChannelStreamSettings.MeaLayout, which
            // therefore must be set by then.
            if (daqRunning)
            {
                UIAction.BeginInvoke(() =>
                {
                    crossChannelInstrumentViewModel.InputChannelLayoutChangedTo(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), arrayName);
                    crossChannelInstrumentViewModel.OutputChannelLayoutChangeTo(ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(crossChannelStreamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex)));
                });
            }

            //Save changes made for the selected electrodearray
            if (crossChannelInstrumentViewModel.SelectedArray != arrayIndex)
            {
                // Before switching, the view model's current operation is stored under the
                // previous array's serial number, so that array's edits survive. Nothing is stored
                // when the same index is selected again.
                var serialNumber = GetSerialNumber(crossChannelInstrumentViewModel.SelectedArray);
                crossChannelOperationsPerArray[serialNumber] = CrossChannelOperationTypeFactory.GetCrossChannelOperationType(crossChannelInstrumentViewModel.CurrentCrossChannelOperationViewModel.Settings.GetDeepCopy());
                crossChannelInstrumentViewModel.SelectedArray = arrayIndex;
            }

            // The view model then shows the operation the subclass returns for the newly selected
            // array.
            crossChannelInstrumentViewModel.SelectCrossChannelOperation(GetCrossChannelOperationSettings(arrayIndex).Settings);

            // Channel info is only pushed when the input has a channel state map.
            if (streamSettings.ChannelStateMap != null)
            {
                crossChannelInstrumentViewModel.SetChannelInfo(arrayName, ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex)), streamSettings.ChannelStateMap);
            }

            crossChannelInstrumentViewModel.InputChannelLayoutChangedTo(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), arrayName);
        }

        /// <summary>
        /// Finds the stored input settings with the same stream GUID as the changed one and updates
        /// only the first match. At least one must match, or indexing the empty list throws.
        /// </summary>
        protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.Sampled).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            // A null incoming map clears the stored one. Otherwise a copy is created first if none
            // exists, so GenerateMapWithSelection always has an object to work on. The output info
            // is rebuilt afterwards in either case.
            if (args.StreamSettings.ChannelStateMap == null)
            {
                sameStreams[0].ChannelStateMap = null;
            }
            else
            {
                if (sameStreams[0].ChannelStateMap == null)
                {
                    sameStreams[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                }

                sameStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
            MakeInfoFromChannelStateMap();
        }

        /// <summary>
        /// Rebuilds the output info stream from the current input: it clears the entities, links
        /// the stream IDs, and copies the info of each channel whose state is Selected. For
        /// example, a map with three channels, two of them Selected, yields two entities and
        /// enables progress.
        /// </summary>
        protected void MakeInfoFromChannelStateMap()
        {
            var inPortSampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

            ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).Entities.Clear();
            SetInfoStreamLabel(crossChannelStreamSettings);
            crossChannelStreamSettings.InfoStream.Stream = crossChannelStreamSettings.StreamID.Guid;
            crossChannelStreamSettings.InfoStream.SourceStream = inPortSampledDataStreamSettings.StreamID.Guid;
            crossChannelStreamSettings.InfoStream.StreamType = enStreamType.Sampled;
            ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).DataSubType = enAnalogSubType.Voltage;

            // Progress is sent only when at least one input channel is selected; a null map or
            // zero selected channels disables it.
            if (inPortSampledDataStreamSettings.ChannelStateMap != null && inPortSampledDataStreamSettings.ChannelStateMap.GetNumberOfSelectedChannels() > 0)
            {
                crossChannelStreamSettings.DoesNotSendProgress = false;
            }
            else
            {
                crossChannelStreamSettings.DoesNotSendProgress = true;
            }

            if (inPortSampledDataStreamSettings.ChannelStateMap != null)
            {
                if (inPortSampledDataStreamSettings.MeaLayout != null)
                {
                    foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelID in inPortSampledDataStreamSettings.ChannelStateMap.ChannelIDs)
                    {
                        if (channelID.Value == ChannelStateMap.EnChannelState.Selected)
                        {
                            var analogChannel = new InfoChannel();
                            analogChannel.Copy(((InfoStreamAnalog) inPortSampledDataStreamSettings.InfoStream).Entities.GetItem(channelID.Key));
                            ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).Entities.Add(analogChannel);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the unit handler, the selected array index and a copy of the info stream onto the
        /// matching stored input settings. The layout and channel map are left to
        /// SetInPortMeaLayout and SetInPortChannelStateMap.
        /// </summary>
        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.Sampled).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            ((SampledDataStreamSettings) sameStreams[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings) args.StreamSettings).PhysicalUnitInfoHandler;
            sameStreams[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            ((SampledDataStreamSettings) sameStreams[0]).InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        /// <summary>
        /// The changed settings' layout object is assigned directly, with no Copy call, to the
        /// first stored input settings with the same stream GUID.
        /// </summary>
        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.Sampled).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            sameStreams[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        /// <summary>
        /// Forwards unchanged to WriteSettingsToOutPort.
        /// </summary>
        protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            WriteSettingsToOutPort(args);
        }

        /// <summary>
        /// Writes into whatever settings object the output port currently holds and raises no
        /// event. When the operations produce no layout or map, the input's layout is used,
        /// together with a copy of the input map or null.
        /// </summary>
        protected void WriteSettingsToOutPort(StreamSettingsChangedEventArgs inStreamSettingsChangedEventArgs)
        {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Sampled);

            var changedStreamSettings = inStreamSettingsChangedEventArgs.StreamSettings as SampledDataStreamSettings;

            // Besides returning the pair, this call also rebuilds the output info entities
            // whenever it gets past its early exits.
            Tuple<MeaLayout, ChannelStateMap> outputLayoutPair = CreateOutputLayout(changedStreamSettings);

            if (outputLayoutPair.Item1 == null)
            {
                outPort.OutPortStreamSettings.MeaLayout = inStreamSettingsChangedEventArgs.StreamSettings.MeaLayout;
            }
            else
            {
                outPort.OutPortStreamSettings.MeaLayout = outputLayoutPair.Item1;
            }

            if (outputLayoutPair.Item2 == null)
            {
                outPort.OutPortStreamSettings.ChannelStateMap = inStreamSettingsChangedEventArgs.StreamSettings.ChannelStateMap?.Copy();
            }
            else
            {
                outPort.OutPortStreamSettings.ChannelStateMap = outputLayoutPair.Item2;
            }

            var outputOutPortStreamSettings = (SampledDataStreamSettings) outPort.OutPortStreamSettings;
            outputOutPortStreamSettings.PhysicalUnitInfoHandler = changedStreamSettings.PhysicalUnitInfoHandler;
            outputOutPortStreamSettings.SelectedArrayIndex = changedStreamSettings.SelectedArrayIndex;
        }

        /// <summary>
        /// Runs only when the first input settings are sampled settings and both the output layout
        /// and the map could be built. It then installs crossChannelStreamSettings on the output
        /// port and raises three change events in the order Configure, Edit, SPGDialog.
        /// </summary>
        public void ChangeOutputLayoutSettings()
        {
            if (!(Ports.GetDataInPort(EnStreamType.Sampled).InPortStreamSettings.FirstOrDefault() is SampledDataStreamSettings inPortStreamSettings)) return;

            Tuple<MeaLayout, ChannelStateMap> outputLayoutPair = CreateOutputLayout(inPortStreamSettings);

            if (outputLayoutPair.Item1 == null)
            {
                return;
            }

            if (outputLayoutPair.Item2 == null)
            {
                return;
            }

            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.Sampled);
            outPort.OutPortStreamSettings = crossChannelStreamSettings;
            outPort.OutPortStreamSettings.MeaLayout = outputLayoutPair.Item1;
            outPort.OutPortStreamSettings.ChannelStateMap = outputLayoutPair.Item2;

            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.Configure));
            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.Edit));
            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.SPGDialog));
        }

        /// <summary>
        /// Returns (null, null) when there are no operations, no input layout or no input map.
        /// Otherwise each operation produces a layout for its own array, restricted to that array's
        /// selected channels, and the results are merged into one layout and one channel map.
        /// </summary>
        private Tuple<MeaLayout, ChannelStateMap> CreateOutputLayout(SampledDataStreamSettings e)
        {
            int numberOfOperations = crossChannelOperationsPerArray.Count;
            if (numberOfOperations <= 0)
            {
                return new Tuple<MeaLayout, ChannelStateMap>(null, null);
            }

            MeaLayout inputlayout = e.MeaLayout;
            if (inputlayout == null)
            {
                return new Tuple<MeaLayout, ChannelStateMap>(null, null);
            }

            var inputChannelMap = e.ChannelStateMap;
            if (inputChannelMap == null) return new Tuple<MeaLayout, ChannelStateMap>(null, null);

            var hwIdsSet = new Dictionary<int, string>();

            var outputMap = new ChannelStateMap();

            var layout = inputlayout;
            var header = inputlayout.GetHeaderCopy();
            // Works on a copy of the input header. It is given the array type name "XCT" and
            // passed to each array replacement below.
            header.ArrayTypeName = "XCT";

            //Create empty dictionary
            var multiWellInfo = new Dictionary<string, List<MultiLinearLayoutInfo.MultiLinearChannel>>();
            if (inputlayout.MultiWellInfo?.MultiLinearLayoutInfo != null)
            {
                for (int a = 0; a < inputlayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count; ++a)
                {
                    multiWellInfo.Add(inputlayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[a].ArrayName, new List<MultiLinearLayoutInfo.MultiLinearChannel>());
                }
            }

            foreach (KeyValuePair<string, CrossChannelOperationType> crossChannelOperationPerArray in crossChannelOperationsPerArray)
            {
                // Keys beginning with "Dummy" take no part in the output.
                if (crossChannelOperationPerArray.Key.StartsWith("Dummy"))
                {
                    continue;
                }

                var arrayIndex = GetArrayIndex(crossChannelOperationPerArray.Key);

                var hwIds = inputlayout.GetHardwareIDsForArray(arrayIndex);

                var selectedHwIds = new List<int>();
                foreach (var hwId in hwIds)
                {
                    // Only hardware IDs that the input map marks as Selected go into this array's
                    // map; IDs missing from the map count as not selected.
                    if (inputChannelMap.ChannelIDs.TryGetValue(hwId, out var state) && state == ChannelStateMap.EnChannelState.Selected)
                    {
                        selectedHwIds.Add(hwId);
                    }
                }

                var map = new ChannelStateMap();
                map.GenerateMapFromHwIDs(hwIds, selectedHwIds);

                Tuple<MeaLayout, ChannelStateMap> individualOutputLayout =
                    crossChannelOperationPerArray.Value.GetOutputLayout(MeaLayout.GetMeaLayoutForArray(arrayIndex, inputlayout), map);

                // A single null layout from any operation ends the whole merge at once and
                // discards arrays merged before it.
                if (individualOutputLayout.Item1 == null)
                {
                    // when getting null layout, the input layout is returned with an empty channel map
                    return new Tuple<MeaLayout, ChannelStateMap>(inputlayout, new ChannelStateMap());
                }

                // An operation that produces no electrodes leaves its array unchanged in the
                // output.
                if (individualOutputLayout.Item1.Electrodes(0).Count == 0)
                {
                    continue;
                }

                if (inputlayout.MultiWellInfo?.MultiLinearLayoutInfo == null)
                {
                    // Without multilinear info, the array at arrayIndex in the growing layout is
                    // replaced by the operation's electrodes, using the renamed header.
                    layout = MeaLayout.GetMultiWellMeaLayoutWithChangedArray(layout, arrayIndex, individualOutputLayout.Item1.Electrodes(0), header);
                }
                // Carries the creation type from the operation's single-array result into position
                // arrayIndex.
                layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[arrayIndex].ArrayCreationType =
                    individualOutputLayout.Item1.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[0].ArrayCreationType;

                //Add channels to outputmap
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelMap in individualOutputLayout.Item2.ChannelIDs)
                {
                    // The first array to report a channel keeps its state; later duplicates are
                    // ignored.
                    if (!outputMap.ChannelIDs.ContainsKey(channelMap.Key))
                    {
                        outputMap.Add(channelMap.Key, channelMap.Value);
                    }
                }

                foreach (MeaElectrode electrode in individualOutputLayout.Item1.Electrodes(0))
                {
                    //this if has to be done outside of the !hwIdsSet if, because the same array may get added twice or more. then, a hwId will throw an
                    //exception as a multilinearinfo layout cannot have two electrode with the same hwId
                    if (inputlayout.MultiWellInfo?.MultiLinearLayoutInfo != null) multiWellInfo[crossChannelOperationPerArray.Key].Add(new MultiLinearLayoutInfo.MultiLinearChannel(electrode.HardwareID, electrode.HardwareIDOffset, electrode.Name, electrode.ElectrodeType));

                    // Records each hardware ID once, with the first array's electrode name. The ID
                    // is only recorded when the input map lacks it or marks it Selected. For
                    // example, an ID that is in the map but not Selected is skipped here, yet
                    // still reaches outputMap below with its input state.
                    if (!hwIdsSet.ContainsKey(electrode.HardwareID))
                    {
                        //First array overwrites the other ones with the same hwId
                        if (!inputChannelMap.ChannelIDs.ContainsKey(electrode.HardwareID) ||
                            inputChannelMap.ChannelIDs.ContainsKey(electrode.HardwareID) &&
                            inputChannelMap.ChannelIDs[electrode.HardwareID] == ChannelStateMap.EnChannelState.Selected)
                        {
                            hwIdsSet[electrode.HardwareID] = electrode.Name;
                        }
                    }

                    // IDs new to the output map keep their input state. IDs the input never had,
                    // such as newly created cross-channel IDs, become Selected.
                    if (!outputMap.ChannelIDs.ContainsKey(electrode.HardwareID))
                    {
                        if (inputChannelMap.ChannelIDs.ContainsKey(electrode.HardwareID))
                        {
                            outputMap.ChannelIDs[electrode.HardwareID] = inputChannelMap.ChannelIDs[electrode.HardwareID];
                        }
                        else
                        {
                            outputMap.ChannelIDs[electrode.HardwareID] = ChannelStateMap.EnChannelState.Selected;
                        }
                    }
                }
            }

            if (inputlayout.MultiWellInfo?.MultiLinearLayoutInfo != null)
            {
                // Multilinear output is rebuilt as one dynamic wireless layout from the collected
                // per-array channel lists. The merged layout must have at least as many array
                // infos as layout, because the loop indexes it by layout's count.
                var multiWellLayoutInfo = new MultiLinearLayoutInfo(multiWellInfo);
                var mergedMultiWellLayout = DataSourceMeaConfiguration.GetDynamicWirelessLayout(true, "XC_Dummy", "XC", multiWellLayoutInfo, true);
                for (int i = 0; i < layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count; i++)
                {
                    mergedMultiWellLayout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[i].ArrayCreationType =
                        layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[i].ArrayCreationType;
                }
                layout = mergedMultiWellLayout;
            }

            // Rebuilds the output info entities for the collected IDs as a side effect of
            // computing the layout.
            CreateInfoFromIDSet(hwIdsSet);
            return new Tuple<MeaLayout, ChannelStateMap>(layout, outputMap);
        }

        /// <summary>
        /// Static, so one lock is shared by all instances, and info rebuilding in
        /// CreateInfoFromIDSet runs for one instance at a time.
        /// </summary>
        private static readonly object SyncObj = new object();

        /// <summary>
        /// Resets the output info stream like MakeInfoFromChannelStateMap, then adds one info
        /// channel per collected ID.
        /// </summary>
        private void CreateInfoFromIDSet(Dictionary<int, string> ids)
        {
            lock (SyncObj)
            {
                //ids should always have at least one element
                //get StreamSettings for xCTrigger
                var inPortSampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;

                ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).Entities.Clear();
                SetInfoStreamLabel(crossChannelStreamSettings);
                crossChannelStreamSettings.InfoStream.Stream = crossChannelStreamSettings.StreamID.Guid;
                crossChannelStreamSettings.InfoStream.SourceStream = inPortSampledDataStreamSettings.StreamID.Guid;
                crossChannelStreamSettings.InfoStream.StreamType = enStreamType.Sampled;
                ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).DataSubType = enAnalogSubType.Voltage;
                var idsRemainingToFill = new Dictionary<int, string>();
                // IDs the input info already has are copied as they are; the others are filled in
                // afterwards from a template.
                foreach (KeyValuePair<int, string> id in ids)
                {
                    // Cross channel is hardware compatible to voltage
                    if (((InfoStreamAnalog) inPortSampledDataStreamSettings.InfoStream).Entities.Contains(id.Key))
                    {
                        var analogChannel = new InfoChannel();
                        analogChannel.Copy(((InfoStreamAnalog) inPortSampledDataStreamSettings.InfoStream).Entities.GetItem(id.Key));
                        ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).Entities.Add(analogChannel);
                    }
                    else
                    {
                        idsRemainingToFill[id.Key] = id.Value;
                    }
                }

                // The template is the channel whose ID comes first in the input entities, so the
                // input info must hold at least one entity or First throws. For example, with ids
                // {3: "A", 900: "B"} and input channel 3 present, 3 is copied and 900 is cloned
                // from the template with ID 900 and label "B".
                int maxId = ((InfoStreamAnalog) inPortSampledDataStreamSettings.InfoStream).Entities.GetIDs().First();
                InfoChannel maxChannel = ((InfoStreamAnalog) inPortSampledDataStreamSettings.InfoStream).Entities.GetItem(maxId);
                foreach (KeyValuePair<int, string> id in idsRemainingToFill)
                {
                    var xcCHannelInfo = new InfoChannel();

                    xcCHannelInfo.Copy(maxChannel);
                    xcCHannelInfo.ID = id.Key;
                    xcCHannelInfo.Label = id.Value;
                    ((InfoStreamAnalog) crossChannelStreamSettings.InfoStream).Entities.Add(xcCHannelInfo);
                }
            }
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            // Keeps the view model's displayed name equal to the instrument's user-defined name.
            crossChannelInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
        }
    }
}
