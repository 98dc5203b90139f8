/*
 * Shared machinery of filter instruments that take sampled voltage data on one in-port and offer
 * filtered data on one out-port. Derived classes supply a filter parameter per array index and the
 * display update. SetDspFilter maps every hardware ID of every array to that array's parameter and
 * passes the map and the sample rate to a per-channel filter bank, which GetFilteredData then runs
 * on each packet. Stream-settings handlers copy layout, selection and unit info into the in-port
 * copy and the out-port, and MakeInfoFromChannelStateMap rebuilds the out-port channel list.
 * InitializeStreams must run first, since later methods use filterStreamSettings.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using LorreNia.BranelorFilterInstrument;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;

namespace CommonInstruments.CommonFilterInstrument
{
    /// <summary>
    /// Base of the filter instruments: filters the sampled data of its in-port channel by channel with
    /// Branelor.DspFilterNet (the filter parameter of each array) and offers the filtered data at its out-port.
    /// </summary>
    public abstract class FilterInstrumentBase : DataProcessingInstrument
    {
        /// <summary>
        /// Created in InitializeStreams. Its stream ID tags every filtered packet.
        /// </summary>
        protected SampledDataStreamSettings filterStreamSettings;
        /// <summary>
        /// Set by derived classes. SetDspFilter, SetSelectedElectrodeArray and the name handler
        /// allow it to be null.
        /// </summary>
        protected FilterInstrumentViewModelBase filterInstrumentViewModel;

        /// <summary>
        /// Set clears the bank's filters, and they are rebuilt from the new parameters on the next
        /// packet, so the filter state restarts after each SetDspFilter.
        /// </summary>
        private readonly DspFilterBank dspFilterBank = new DspFilterBank();

        public FilterSettings FilterSettings
        {
            // Cast of the base Settings, which throws InvalidCastException if Settings holds
            // another type.
            get { return (FilterSettings)Settings; }
            set { Settings = value; }
        }

        /// <summary> The filter parameter of an array. </summary>
        public abstract FilterParameter GetFilterParameter(int arrayIndex);

        /// <summary> Filters the last data again with changed filter parameters and shows them. </summary>
        public abstract void RecalculateAndDrawFilteredData();

        protected abstract void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName);

        protected void InitializeStreams()
        {
            AddDataInPort(new StreamSettings(EnStreamType.AnalogData, EnStreamSpecificType.Sampled_Voltage, "Raw Data", true) { InfoStream = new InfoStreamAnalog() });

            // DoesNotSendProgress starts true. MakeInfoFromChannelStateMap clears it once the
            // in-port has selected channels.
            filterStreamSettings = new SampledDataStreamSettings(EnStreamType.AnalogData, EnStreamSpecificType.FilteredData, "Filtered Data", true) { InfoStream = new InfoStreamAnalog(), DoesNotSendProgress = true };
            AddDataOutPort(filterStreamSettings);
        }

        protected StreamSettings GetInPortStreamSettings()
        {
            // Only the first stream settings of the analog in-port is used. The result is null
            // when the port is missing or has no settings.
            DataInPort inPort = Ports.GetDataInPort(EnStreamType.AnalogData);
            if (inPort != null && inPort.InPortStreamSettings.Count > 0)
            {
                return inPort.InPortStreamSettings[0];
            }
            return null;
        }

        /// <summary>
        /// Designs the filters of the channels from the filter parameters of their arrays and the sample rate of the in-port stream.
        /// </summary>
        public void SetDspFilter()
        {
            var streamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            // Taken from the in-port unit info. When that is missing or zero, the view model's
            // signal sample frequency is used instead; with neither available it stays 0.
            decimal sampleRate = streamSettings?.PhysicalUnitInfoHandler?.GetSampleRate() ?? 0;
            if (sampleRate == 0 && filterInstrumentViewModel != null)
            {
                sampleRate = filterInstrumentViewModel.SignalSampleFrequency;
            }

            var parameterPerChannel = new Dictionary<int, FilterParameter>();
            MeaLayout layout = streamSettings?.MeaLayout;
            if (layout != null)
            {
                // All channels of array i map to GetFilterParameter(i). A hardware ID listed under
                // two arrays keeps the later array's parameter.
                for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
                {
                    FilterParameter arrayParameter = GetFilterParameter(arrayIndex);
                    foreach (int hwId in layout.GetHardwareIDsForArray(arrayIndex))
                    {
                        parameterPerChannel[hwId] = arrayParameter;
                    }
                }
            }

            // Channels missing from the map, which means all channels when there is no layout, use
            // the selected array's parameter, or array 0's when there is no view model.
            dspFilterBank.Set(GetFilterParameter(filterInstrumentViewModel?.SelectedArray ?? 0), parameterPerChannel, sampleRate);
        }

        /// <summary>
        /// Filters the channels of a packet; the result is a packet of the out-port stream.
        /// </summary>
        public DataPacketEventArgs GetFilteredData(RawDataPacket<int> rawDataPacket)
        {
            // Before any data arrives the packet may be null. The bank then returns null, and the
            // event carries no packet.
            return new DataPacketEventArgs(filterStreamSettings.StreamID, dspFilterBank.Process(rawDataPacket));
        }

        /// <summary> Gives all arrays the filter parameter of the selected array. </summary>
        public void ApplySelectedFilterToAllArrays()
        {
            FilterParameter selected = GetFilterParameter(filterInstrumentViewModel.SelectedArray);
            foreach (FilterParameter filterParameter in FilterSettings.FilterParameters.Values)
            {
                // The selected parameter is skipped by reference so it is not copied onto itself.
                // All the others take its values, and then RecalculateAndDrawFilteredData runs.
                if (!ReferenceEquals(filterParameter, selected))
                {
                    filterParameter.SetAllParametersTo(selected);
                }
            }
            RecalculateAndDrawFilteredData();
        }

        /// <summary> A channel was (de)selected in the multiwell panel. </summary>
        public void UpdateChannelSelected(int hardwareID, bool selected)
        {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.AnalogData);
            // Without a channel state map there is nothing to update, and no settings change event
            // is sent.
            if (outPort.OutPortStreamSettings.ChannelStateMap == null)
            {
                return;
            }
            outPort.OutPortStreamSettings.ChannelStateMap.SetChannelSelected(hardwareID, selected);
            // The settings get the result of Copy() rather than the port's own map object.
            FilterSettings.ChannelStateMap = outPort.OutPortStreamSettings.ChannelStateMap.Copy();
            // Tells consumers of the out-port that only the channel selection has changed.
            outPort.SendEvtStreamSettingsChanged(new StreamSettingsChangedEventArgs(outPort.OutPortStreamSettings, outPort, EnStreamSettingsChangedAction.ChannelStateMapChanged));
        }

        protected void SetLayout(bool isFromDeserialize)
        {
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();
            if (inPortStreamSettings?.MeaLayout == null)
            {
                return;
            }

            MeaLayout layout = inPortStreamSettings.MeaLayout;
            FilterSettings.IsMultiLinearLayout = layout.MultiWellInfo?.MultiLinearLayoutInfo != null;
            // Multi-well here just means the layout has more than one array.
            FilterSettings.IsMultiWellLayout = layout.GetNumberOfArrays() > 1;

            // one filter parameter per array, the missing ones as copy of the first
            if (!isFromDeserialize && FilterSettings.IsMultiWellLayout)
            {
                // Requires FilterParameters to be non-empty, because First throws on an empty
                // collection.
                FilterParameter template = FilterSettings.FilterParameters.Values.First();
                for (int arrayIndex = 0; arrayIndex < layout.GetNumberOfArrays(); arrayIndex++)
                {
                    // Parameters are keyed by GetSerialNumber, so arrays named A1 and A2 get keys
                    // A1 and A2. Existing keys, including all keys during deserialization, are
                    // left as they are.
                    string serialNumber = GetSerialNumber(layout, arrayIndex);
                    if (!FilterSettings.FilterParameters.ContainsKey(serialNumber))
                    {
                        FilterSettings.FilterParameters[serialNumber] = new FilterParameter(template);
                    }
                }
            }

            // Finishes by selecting the in-port's array, which updates the view model and the
            // display.
            SetSelectedElectrodeArray(inPortStreamSettings.SelectedArrayIndex);
        }

        protected static string GetSerialNumber(MeaLayout layout, int arrayIndex)
        {
            // Multi-linear layouts use the multiwell array name, other multi-array layouts use the
            // plain array name, and a single array uses the MEA ID.
            if (layout.MultiWellInfo?.MultiLinearLayoutInfo != null)
            {
                return layout.GetMultiwellArrayNameFromArrayIndex(arrayIndex);
            }
            return layout.GetNumberOfArrays() > 1 ? layout.GetArrayNameFromArrayIndex(arrayIndex) : layout.MeaID;
        }

        public void SetSelectedElectrodeArray(int arrayIndex)
        {
            StreamSettings streamSettings = GetInPortStreamSettings();
            if (streamSettings?.MeaLayout == null)
            {
                return;
            }

            // With several arrays the display name is the MEA name plus the array name; for
            // example, Plate and B2 give "Plate B2".
            string arrayName = streamSettings.MeaLayout.GetNumberOfArrays() > 1
                ? streamSettings.MeaLayout.MeaName + " " + streamSettings.MeaLayout.GetArrayNameFromArrayIndex(arrayIndex)
                : streamSettings.MeaLayout.MeaName;

            if (filterInstrumentViewModel != null)
            {
                filterInstrumentViewModel.SelectedArray = arrayIndex;
            }
            UpdateDisplayLayoutTo(streamSettings.MeaLayout.GetDisplayElectrodeArrayLayout(arrayIndex), arrayName);
        }

        protected void SetInPortChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            // Finds the in-port entries with the changed stream's GUID and updates only the first.
            // Indexing throws if the stream is not on the in-port.
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            if (args.StreamSettings.ChannelStateMap == null)
            {
                // A null incoming map clears the in-port map.
                sameStreams[0].ChannelStateMap = null;
            }
            else
            {
                if (sameStreams[0].ChannelStateMap == null)
                {
                    // The first map for this stream starts as a copy of the incoming one.
                    sameStreams[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                }

                sameStreams[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
            }
            // The out-port channel info is rebuilt after every selection change.
            MakeInfoFromChannelStateMap();
        }

        /// <summary> The out-port stream carries the selected channels of the in-port stream. </summary>
        protected void MakeInfoFromChannelStateMap()
        {
            var inPortSampledDataStreamSettings = GetInPortStreamSettings() as SampledDataStreamSettings;
            if (inPortSampledDataStreamSettings == null)
            {
                return;
            }

            ((InfoStreamAnalog)filterStreamSettings.InfoStream).Entities.Clear();
            // The channel list was cleared just above. The labels, stream IDs and type are now set
            // anew, linking the output to its source stream.
            SetInfoStreamLabel(filterStreamSettings);
            filterStreamSettings.InfoStream.Stream = filterStreamSettings.StreamID.Guid;
            filterStreamSettings.InfoStream.SourceStream = inPortSampledDataStreamSettings.StreamID.Guid;
            filterStreamSettings.InfoStream.StreamType = enStreamType.Sampled;
            ((InfoStreamAnalog)filterStreamSettings.InfoStream).DataSubType = enAnalogSubType.Voltage;

            // Progress is suppressed while there is no map or no channel is selected.
            filterStreamSettings.DoesNotSendProgress = inPortSampledDataStreamSettings.ChannelStateMap == null || inPortSampledDataStreamSettings.ChannelStateMap.GetNumberOfSelectedChannels() == 0;

            if (inPortSampledDataStreamSettings.ChannelStateMap != null && inPortSampledDataStreamSettings.InfoStream != null)
            {
                foreach (KeyValuePair<int, ChannelStateMap.EnChannelState> channelID in inPortSampledDataStreamSettings.ChannelStateMap.ChannelIDs)
                {
                    // Only selected channels that also exist in the in-port info are copied, in
                    // the map's order, so the out-port lists a subset of the input channels.
                    if (channelID.Value == ChannelStateMap.EnChannelState.Selected && ((InfoStreamAnalog)inPortSampledDataStreamSettings.InfoStream).Entities.Contains(channelID.Key))
                    {
                        var analogChannel = new InfoChannel();
                        analogChannel.Copy(((InfoStreamAnalog)inPortSampledDataStreamSettings.InfoStream).Entities.GetItem(channelID.Key));
                        ((InfoStreamAnalog)filterStreamSettings.InfoStream).Entities.Add(analogChannel);
                    }
                }
            }
        }

        protected void SetInPortSampledStreamSettings(StreamSettingsChangedEventArgs args)
        {
            // Updates the first in-port entry with the changed stream's GUID: unit info, selected
            // array and a copy of the info stream. Both casts throw if either side is not sampled
            // data settings.
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            ((SampledDataStreamSettings)sameStreams[0]).PhysicalUnitInfoHandler = ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            sameStreams[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            ((SampledDataStreamSettings)sameStreams[0]).InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        protected void SetInPortMeaLayout(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> sameStreams = Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings.FindAll(e => e.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));

            // The in-port copy takes the new layout, which SetLayout, SetDspFilter and
            // SetSelectedElectrodeArray read later.
            sameStreams[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        /// <summary> The out-port stream gets the layout, channels and sample rate of the in-port stream. </summary>
        protected void CopySettingsToOutPort(StreamSettingsChangedEventArgs args)
        {
            DataOutPort outPort = Ports.GetDataOutPort(EnStreamType.AnalogData);
            var changedStreamSettings = args.StreamSettings as SampledDataStreamSettings;

            outPort.OutPortStreamSettings.MeaLayout = args.StreamSettings.MeaLayout;
            // The map is copied and becomes null when the incoming map is null.
            outPort.OutPortStreamSettings.ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();

            var outputOutPortStreamSettings = (SampledDataStreamSettings)outPort.OutPortStreamSettings;
            // Unit info becomes null when the changed settings are not sampled data settings. The
            // out-port cast itself must succeed.
            outputOutPortStreamSettings.PhysicalUnitInfoHandler = changedStreamSettings?.PhysicalUnitInfoHandler;
            outputOutPortStreamSettings.SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
        }

        protected override void HandleUserDefinedInstrumentNameChanged()
        {
            if (filterInstrumentViewModel != null)
            {
                // Keeps the view model's name in step with the instrument's user-defined name.
                filterInstrumentViewModel.UserDefinedInstrumentName = UserDefinedInstrumentName;
            }
        }
    }
}
