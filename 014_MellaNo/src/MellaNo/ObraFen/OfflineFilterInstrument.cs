/*
 * Filters analog data packets from the input port in one of two modes: Analyzer, which filters a
 * live stream, draws raw and filtered traces and forwards each filtered packet with progress
 * events, and Explorer, which filters packets requested one at a time and forwards them as
 * explorer packets. Two fields carry state between calls: offlineFilterMode is set by
 * DoStartDataProcessing and HandleExplorerDataPacket, and rawDataPacket keeps the last raw packet
 * so RecalculateAndDrawFilteredData can filter it again after a settings change. Stream-settings
 * changes are written into the input stream entry, copied to the output port, and then used to
 * refresh layout, channel info and display sample rates. All display work is posted with
 * UIAction.BeginInvoke, and only while the instrument window is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CommonInstruments.CommonFilterInstrument;
using BranelorDisplayControls.FilterAnalyzerDisplay;
using WelraTra.Helper;
using LorreNia.BranelorFilterInstrument;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;

namespace MellaNo.ObraFen
{
    /// <summary>
    /// Registers the class as an analyzer-mode extension with Multiple cardinality, so a
    /// configuration can hold more than one of these filters.
    /// </summary>
    [BranelorExtensionMetadata(
         UniqueName = "OfflineFilterInstrument",
         Description = "Offline filtering of raw data",
         DisplayName = "Filter",
         DeviceCategory = "None",
         PaletteCategory = "General",
         Guid = "3DBEC31A-9694-442A-9FD8-5752DADFFED3",
         OperationMode = "Analyzer",
         VersionMajor = 1,
         VersionMinor = 6,
         VersionPatchLevel = 0,
         VersionBuild = "0",
         ReleaseTag = "Public",
         StatusTag = "Standard",
         Cardinality = "Multiple",
         BundleName = "MellaNo",
         Author = "Example Instruments",
         Copyright = "(c) Example Instruments",
         Url = "http://www.instruments.example",
         IconImagePath = "Resources/OfflineFilterIcon.png")]
    public class OfflineFilterInstrument : FilterInstrumentBase
    {
        /// <summary>
        /// The arrayIndex argument is not used: every caller gets the first entry's parameter, and
        /// LINQ First throws InvalidOperationException if FilterParameters is empty.
        /// </summary>
        public override FilterParameter GetFilterParameter
            (int
                arrayIndex)
        {
            return this.FilterSettings.FilterParameters.First()
                .Value;
        }

        public OfflineFilterInstrument()
        {
            // The instrument starts in Analyzer mode and stays there until DoStartDataProcessing
            // or an Explorer packet changes offlineFilterMode.
            this.isOfflineInstrument = true;
            this.InitializeStreams();
            this.Settings = new FilterSettings();
            // The view model is created after Settings is assigned, and LoadUI and the settings
            // handlers all cast it to OfflineFilterInstrumentViewModel.
            this.filterInstrumentViewModel = new OfflineFilterInstrumentViewModel(this);
            this.offlineFilterMode = FilterMode.Analyzer;
        }

        /// <summary>
        /// Reads only the first child of the given settings element, so input such as
        /// &lt;Root&gt;&lt;FilterSettings/&gt;&lt;/Root&gt; deserializes just the inner
        /// FilterSettings element.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(
            string xmlSettingsNodeString,
            string pathToConfigFiles)
        {
            XElement el = XElement.Parse(xmlSettingsNodeString);
            // If the element has no child node, node is null and node.ToString() throws
            // NullReferenceException.
            XNode node = el.FirstNode;

            FilterSettings filterSettings;
            // FilterSettings takes whatever the out parameter holds, whatever the result; the
            // caller must check the returned tuple.
            ResultTuple foundResultTuple = FilterSettings.FromXmlString(node.ToString(), out filterSettings);
            this.FilterSettings = filterSettings;
            this.UserDefinedInstrumentName = this.FilterSettings.UserDefinedName;

            // Guards against a missing view model so the name is still stored on the instrument
            // itself.
            if (this.filterInstrumentViewModel != null)
            {
                this.filterInstrumentViewModel.UserDefinedInstrumentName = this.FilterSettings.UserDefinedName;
            }

            return foundResultTuple;
        }

        /// <summary>
        /// Sets the root data context to the instrument view model, and the filter display and
        /// multiwell panel to that view model's sub-models, before the layout is applied.
        /// </summary>
        protected override System.Windows.FrameworkElement LoadUI()
        {
            OfflineFilterInstrumentUI ui = new OfflineFilterInstrumentUI {DataContext = this.filterInstrumentViewModel};

            ui.FilterOfflineDisplay.DataContext = ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).FilterOfflineDisplayViewModel;
            ui.MultiwellLayoutPanel.DataContext = this.filterInstrumentViewModel.MultiwellLayoutViewModel;

            // SetLayout runs before the focused channel is reset, so the reset applies to the
            // layout that is now current.
            this.SetLayout(false);
            ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).FilterOfflineDisplayViewModel.ResetFocusedChannel();

            return ui;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            switch (args.DataEndType)
            {
                // Analyzer: returns early without resuming if no input stream is connected;
                // otherwise marks acquisition as running before the resume below.
                case EnumDataEndType.Analyzer:
                    {
                        this.offlineFilterMode = FilterMode.Analyzer;

                        if (this.GetInPortStreamSettings() != null)
                        {
                            ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).IsDataAcquisitionRunning =
                                true;
                        }
                        else
                        {
                            return ResultTuple.CreateOkTuple();
                        }

                        break;
                    }

                // Explorer only records the mode; any other DataEndType leaves the mode unchanged,
                // and both still reach the resume call.
                case EnumDataEndType.Explorer:
                    {
                        this.offlineFilterMode = FilterMode.Explorer;
                        break;
                    }
            }

            // Passes 0 as the timestamp; DoResumeDataProcessing ignores it and only clears plots
            // and rebuilds the DSP filter.
            this.DoResumeDataProcessing(0);

            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Both branches return OK; the only effect is clearing the running flag when an input
        /// stream is connected.
        /// </summary>
        protected override ResultTuple DoStopDataProcessing()
        {
            if (this.GetInPortStreamSettings() != null)
            {
                ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).IsDataAcquisitionRunning = false;
            }
            else
            {
                return ResultTuple.CreateOkTuple();
            }

            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Clears the old traces before SetDspFilter builds the filter again, so a new run starts
        /// with empty plots and current filter settings.
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            if (this.GetInPortStreamSettings() != null)
            {
                this.ClearPlots();

                this.SetDspFilter();
            }
            else
            {
                return ResultTuple.CreateOkTuple();
            }

            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // Packets are dropped while no input stream is connected or after acquisition has been
            // canceled.
            if (this.GetInPortStreamSettings() == null)
            {
                return;
            }

            if (this.IsDataAcquisitionCanceled)
            {
                return;
            }

            StopPacketEventsArgs stopPacketEventsArgs = dataEventArgs as StopPacketEventsArgs;
            if (stopPacketEventsArgs != null)
            {
                // The input stream ID is read before forwarding, because progress is tracked per
                // input stream while the stop packet goes out under the filter's own output stream
                // ID.
                StreamID streamId = this.GetInPortStreamSettings()
                                        .StreamID;
                this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                    .SendEvtStopPacket(
                        new StopPacketEventsArgs(this.filterStreamSettings.StreamID));
                // Marks this input stream finished in the progress handler once the stop packet
                // has been passed downstream.
                this.progressHandler.SetStreamFinished(streamId);

                return;
            }

            DataPacketEventArgs args = dataEventArgs as DataPacketEventArgs;
            if (args != null)
            {
                // The raw packet is kept so that a later filter-settings change can be applied
                // again to the same data.
                this.rawDataPacket = args.DataPacket;

                DataPacketEventArgs filteredArgs = this.GetFilteredData(args.DataPacket);
                // Only Analyzer mode draws here; in Explorer mode, HandleExplorerDataPacket does
                // the drawing.
                if (this.offlineFilterMode == FilterMode.Analyzer)
                {
                    this.DrawFilterData(args.DataPacket, filteredArgs.DataPacket);
                }
                
                // FirstData, NewData and Progress go out in this order for every packet, each
                // carrying the filtered packet's To timestamp and stream ID.
                this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                    .SendEvtFirstData(
                        new ProgressEventArgs(filteredArgs.DataPacket.To, filteredArgs.StreamID));

                this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                    .SendEvtNewData(filteredArgs);

                ProgressEventArgs evt = new ProgressEventArgs(filteredArgs.DataPacket.To, filteredArgs.StreamID);
                this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                    .SendEvtProgress(evt);
            }
        }

        /// <summary>
        /// Does nothing in Explorer mode. In Analyzer mode it rebuilds the filter from the current
        /// settings and filters the stored raw packet again.
        /// </summary>
        public override void RecalculateAndDrawFilteredData()
        {
            if (this.offlineFilterMode == FilterMode.Analyzer)
            {
                this.SetDspFilter();
                DataPacketEventArgs filteredArgs = this.GetFilteredData(this.rawDataPacket);
                // Calls the one-argument overload, which replaces only the filtered trace and
                // leaves the raw trace as it is.
                this.DrawFilterData(filteredArgs.DataPacket);
            }
        }

        private enum FilterMode
        {
            Explorer,
            Analyzer
        }

        /// <summary>
        /// Shared by the start, continuous-work and recalculation paths to choose between drawing
        /// and explorer forwarding.
        /// </summary>
        private FilterMode offlineFilterMode;
        private RawDataPacket<int> rawDataPacket;

        /// <summary>
        /// Adds the raw and filtered packets to the display together so the two traces stay
        /// aligned.
        /// </summary>
        private void DrawFilterData(RawDataPacket<int> dataPacket, RawDataPacket<int> filteredDataPacket)
        {
            if (this.Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                // BeginInvoke queues the update on the UI thread without blocking the data thread;
                // the lambda reads the captured packets when it runs.
                UIAction.BeginInvoke(
                    () =>
                        {
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.AddElectrodeData(dataPacket, filteredDataPacket);
                        });
            }
        }

        /// <summary>
        /// Clears the previous filtered trace before adding the new one, so recalculations replace
        /// the filtered data instead of stacking it.
        /// </summary>
        private void DrawFilterData(RawDataPacket<int> filteredDataPacket)
        {
            if (this.Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                UIAction.BeginInvoke(
                    () =>
                        {
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.ClearFilterData();
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.AddFilterData(filteredDataPacket);
                        });
            }
        }

        /// <summary>
        /// Clears raw and filtered traces; called from resume so a new run starts with blank plots.
        /// </summary>
        private void ClearPlots()
        {
            if (this.Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                UIAction.BeginInvoke(
                    () =>
                        {
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.ClearAllData();
                        });
            }
        }

        /// <summary>
        /// Each Explorer packet switches the mode to Explorer and rebuilds the DSP filter before
        /// filtering, so current filter settings apply to every requested packet.
        /// </summary>
        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            this.offlineFilterMode = FilterMode.Explorer;

            // The cast uses 'as' but is dereferenced without a check, so a non-packet event raises
            // NullReferenceException here.
            DataPacketEventArgs dataPacketEventArgs = dataEventArgs as DataPacketEventArgs;
            this.SetDspFilter();

            // Stored so RecalculateAndDrawFilteredData can reuse it; that method only redraws in
            // Analyzer mode.
            this.rawDataPacket = dataPacketEventArgs.DataPacket;

            DataPacketEventArgs filteredArgs = this.GetFilteredData(this.rawDataPacket);

            if (this.Settings.IsInstrumentWindowOpen)
            {
                OfflineFilterInstrumentUI view = this.UI as OfflineFilterInstrumentUI;
                // The x-axis range is the packet's From and To divided by 1e06; for example From
                // 2,000,000 and To 3,000,000 give a range of 2.0 to 3.0.
                UIAction.BeginInvoke(
                    () =>
                        {
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.SetXAxisRange(
                                dataPacketEventArgs.DataPacket.From / 1e06,
                                dataPacketEventArgs.DataPacket.To / 1e06);
                            ((OfflineFilterInstrumentViewModel) view.DataContext).FilterOfflineDisplayViewModel.AddElectrodeData(dataPacketEventArgs.DataPacket, filteredArgs.DataPacket);
                        });
            }

            // The filtered packet is forwarded even when the window is closed and nothing is
            // drawn.
            this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                .SendEvtExplorerDatapacket(filteredArgs);
        }

        /// <summary>
        /// Passes the explorer start on to the output port unchanged.
        /// </summary>
        protected override void HandleExplorerStarted(long startTime)
        {
            this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                .SendEvtExplorerStarted(startTime);
        }

        /// <summary>
        /// Passes the explorer finish on to the output port unchanged.
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                .SendEvtExplorerFinished();
        }

        /// <summary>
        /// Handles the setting changes came from outport. 
        /// </summary>
        public override void HandleInPortStreamSettingsChanged(
            StreamSettingsChangedEventArgs args,
            EnStreamSettingsChangedAction changedAction,
            out bool notifyOutPort,
            bool isFromDeserialize,
            DeviceID deviceID)
        {
            // Each case copies the changed part into the matching input-port stream entry, mirrors
            // it to the output port, and then refreshes layout, channel info or sample rates as
            // needed.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.InPortConnected:
                    {
                        // Reads the selected array index before anything else so that SetLayout
                        // below uses the new array.
                        this.filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        SampledDataStreamSettings sampledStreamSettings =
                            args.StreamSettings as SampledDataStreamSettings;
                        // Sample frequency is set only when both a layout and a unit-info handler
                        // are present; otherwise the previous value stays.
                        if ((args.StreamSettings.MeaLayout != null) && (sampledStreamSettings.PhysicalUnitInfoHandler != null))
                        {
                            this.filterInstrumentViewModel.SignalSampleFrequency = sampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                        }

                    // forward everything to OutPort
                    this.SetInPortChannelStateMap(args);
                    this.CopySettingsToOutPort(args);
                    this.SetLayout(false);

                    this.HandleSampleRateChanged(args);
                        // Stream registration with the progress handler happens last, after
                        // settings and layout are in place.
                        this.progressHandler.AddStream(sampledStreamSettings);
                        break;
                    }

                case EnStreamSettingsChangedAction.InPortDisconnected:
                    {
                        DataOutPort outPort = this.Ports.GetDataOutPort(EnStreamType.AnalogData);
                        // Clearing the output channel map and layout keeps downstream instruments
                        // from showing a layout for an input that is gone.
                        outPort.OutPortStreamSettings.ChannelStateMap = null;
                        outPort.OutPortStreamSettings.MeaLayout = null;
                        // Removes the stream so the progress handler stops waiting for its stop
                        // packet.
                        this.progressHandler.RemoveStream(args.StreamSettings.StreamID);
                        break;
                    }

                // The matching input entry is found by stream GUID; indexing [0] throws
                // ArgumentOutOfRangeException if no entry matches.
                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                    {
                        // set the new channel state map for inport stream
                        this.Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings
                            .FindAll(stream => stream.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0]
                            .ChannelStateMap = args.StreamSettings.ChannelStateMap?.Copy();

                        DataOutPort outPort = this.Ports.GetDataOutPort(EnStreamType.AnalogData);
                        // A null map is passed through as null; otherwise the output port stores
                        // the result of Copy() rather than the sender's map.
                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            outPort.OutPortStreamSettings.ChannelStateMap = null;
                        }
                        else
                        {
                            outPort.OutPortStreamSettings.ChannelStateMap =
                                args.StreamSettings.ChannelStateMap.Copy();
                        }

                        // recalculate filtered data
                        this.MakeInfoFromChannelStateMap();
                        // Channel info is rebuilt before SetLayout and the redraw, so both see the
                        // new channel selection.
                        this.SetLayout(isFromDeserialize);
                        this.RecalculateAndDrawFilteredData();

                        break;
                    }

                case EnStreamSettingsChangedAction.SampledDataSettingsChanged:
                    {
                        this.SetInPortSampledStreamSettings(args);
                        // Settings are copied to the output port before the view model reads the
                        // sample rate from the same args.
                        this.CopySettingsToOutPort(args);

                        this.filterInstrumentViewModel.SignalSampleFrequency =
                            ((SampledDataStreamSettings) args.StreamSettings).PhysicalUnitInfoHandler
                            .GetSampleRate();

                        // Rebuilds channel info and then pushes the new rates and ADC step factor
                        // to the display.
                        this.MakeInfoFromChannelStateMap();
                        this.HandleSampleRateChanged(args);
                        
                        break;
                    }

                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                    {
                        this.filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        // The selected array index is written to the view model, the matching
                        // input entry and the output settings, so all three agree before
                        // SetSelectedElectrodeArray and SetLayout run.
                        this.Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings
                            .FindAll(stream => stream.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid))[0]
                            .SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;

                        this.Ports.GetDataOutPort(EnStreamType.AnalogData).OutPortStreamSettings.SelectedArrayIndex =
                            args.StreamSettings.SelectedArrayIndex;

                        this.SetSelectedElectrodeArray(args.StreamSettings.SelectedArrayIndex);
                    
                        this.SetLayout(isFromDeserialize);

                        // RefreshGui runs last, after the layout has been rebuilt for the new
                        // array.
                        this.filterInstrumentViewModel.RefreshGui();

                        break;
                    }

                case EnStreamSettingsChangedAction.SelectedMeaAreaChanged:
                    {
                        this.filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        List<StreamSettings> streamSettings =
                        this.Ports.GetDataInPort(EnStreamType.AnalogData).InPortStreamSettings
                                .FindAll(stream => stream.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
                        // A null incoming map clears the entry's map; otherwise the entry gets a
                        // copy and is then merged with the incoming selection.
                        if (args.StreamSettings.ChannelStateMap == null)
                        {
                            streamSettings[0]
                                .ChannelStateMap = null;
                        }
                        else
                        {
                            streamSettings[0]
                                .ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();

                            // Merge to account for disconnected channels
                            streamSettings[0]
                                .ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                        }

                        // Layout and sampled settings are applied after the channel map and before
                        // the copy to the output port, so downstream receives the full updated
                        // stream.
                        this.SetInPortMeaLayout(args);
                        
                        this.MakeInfoFromChannelStateMap();
                        this.SetInPortSampledStreamSettings(args);
                        this.CopySettingsToOutPort(args);
                        this.SetLayout(isFromDeserialize);
                        
                        break;
                    }

                case EnStreamSettingsChangedAction.StreamRenamed:
                    {
                        // A rename refreshes every part of the input entry: map, layout and
                        // sampled settings.
                        this.filterInstrumentViewModel.SelectedArray = args.StreamSettings.SelectedArrayIndex;

                        this.SetInPortChannelStateMap(args);
                        this.SetInPortMeaLayout(args);
                        this.SetInPortSampledStreamSettings(args);
                        this.CopySettingsToOutPort(args);

                        SampledDataStreamSettings sampledStreamSettings = (SampledDataStreamSettings) args.StreamSettings;
                        // A missing handler or a sample rate of zero falls back to 20000; for
                        // example, GetSampleRate() returning 0 sets SignalSampleFrequency to
                        // 20000.
                        if (sampledStreamSettings.PhysicalUnitInfoHandler == null || sampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate() == decimal.Zero)
                        {
                            this.filterInstrumentViewModel.SignalSampleFrequency = new decimal(20000);
                        }
                        else
                        {
                            this.filterInstrumentViewModel.SignalSampleFrequency = sampledStreamSettings.PhysicalUnitInfoHandler.GetSampleRate();
                        }

                        this.SetLayout(isFromDeserialize);
                        this.HandleSampleRateChanged(args);
                        // Updates whether this stream is expected to send progress, so the
                        // progress handler treats it the right way.
                        this.progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                        break;
                    }

                // Rec Cmd Interface
                case EnStreamSettingsChangedAction.RecCmdSaveOfflineConfig:
                    {
                        // These recording-command actions change nothing here, but still reach the
                        // notifyOutPort assignment below.
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdSelectElectrodes:
                    {
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdSelectMea:
                    {
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdSelectMeaGroup:
                    {
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdSelectStimulusElectrodeArray:
                    {
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdStartRecording:
                    {
                        break;
                    }
                case EnStreamSettingsChangedAction.RecCmdStopRecording:
                    {
                        break;
                    }
            }

            // Every path through the switch, including actions with no case, ends with the output
            // port being notified.
            notifyOutPort = true;
        }

        /// <summary>
        /// Takes display sample rates and the ADC step factor from the first stream on the first
        /// input port that has a unit-info handler, then applies the layout.
        /// </summary>
        protected override void UpdateDisplayLayoutTo(DisplayElectrodeArrayLayout displayLayout, string arrayName)
        {
            FilterOfflineDisplayViewModel display = ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).FilterOfflineDisplayViewModel;

            DataInPort inPort = this.Ports.GetDataInPorts()[0];
            int numberOfStreams = inPort.InPortStreamSettings.Count;
            // The loop stops at the first stream with a handler; if none has one, the display
            // keeps its previous rates and step factor.
            for (int i = 0; i < numberOfStreams; ++i)
            {
                SampledDataStreamSettings inPortInfo = (SampledDataStreamSettings) inPort.InPortStreamSettings[i];
                if (inPortInfo.PhysicalUnitInfoHandler != null)
                {
                    FilterOfflineDisplayViewModel filterOfflineDisplayViewModel = display;
                    filterOfflineDisplayViewModel.ElectrodeSampleRate = inPortInfo.PhysicalUnitInfoHandler.GetSampleRate();
                    filterOfflineDisplayViewModel.FilteredElectrodeSampleRate = inPortInfo.PhysicalUnitInfoHandler.GetSampleRate();
                    // The conversion factor is divided by 1,000,000; for example, a factor of
                    // 59,604 gives a step factor of 0.059604.
                    filterOfflineDisplayViewModel.ElectrodeAdcStepFactor =
                        inPortInfo.PhysicalUnitInfoHandler.GetConversionFactor() / 1000000;

                    break;
                }
            }

            ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).SetLayout(displayLayout, arrayName);

            // The zoom display is cleared after the layout change so it shows no data from the
            // previous layout.
            display.FilterOfflineZoomDisplayViewModel.ClearAllData();
        }

        /// <summary>
        /// Same display update as in UpdateDisplayLayoutTo, but for the stream in args; a
        /// non-sampled StreamSettings makes the cast throw InvalidCastException.
        /// </summary>
        private void HandleSampleRateChanged(StreamSettingsChangedEventArgs args)
        {
            // determine the sample rate from the raw data and set the sample rate for the display
            Branelor.DeviceTools.PhysicalUnitInfoHandler physicalUnitInfoHandler =
                ((SampledDataStreamSettings)args.StreamSettings).PhysicalUnitInfoHandler;
            // With no unit-info handler, the display keeps its current rates and step factor.
            if (physicalUnitInfoHandler != null)
            {
                ((OfflineFilterInstrumentViewModel)this.filterInstrumentViewModel).FilterOfflineDisplayViewModel.ElectrodeSampleRate =
                    physicalUnitInfoHandler.GetSampleRate();
                ((OfflineFilterInstrumentViewModel)this.filterInstrumentViewModel).FilterOfflineDisplayViewModel.FilteredElectrodeSampleRate =
                    physicalUnitInfoHandler.GetSampleRate();
                ((OfflineFilterInstrumentViewModel) this.filterInstrumentViewModel).FilterOfflineDisplayViewModel.ElectrodeAdcStepFactor = 
                    physicalUnitInfoHandler.GetConversionFactor() / 1000000;
            }
        }

        /// <summary>
        /// Passes the explorer x-axis position event on to the output port unchanged.
        /// </summary>
        protected override void HandleEvtExplorerXAxisPosition(
            ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            this.Ports.GetDataOutPort(EnStreamType.AnalogData)
                .SendEvtExplorerXAxisPosition(evtExplorerXAxisPosition);
        }
    }
}
