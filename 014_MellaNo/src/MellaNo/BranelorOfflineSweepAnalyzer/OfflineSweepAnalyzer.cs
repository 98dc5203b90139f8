/*
 * Offline sweep analysis instrument that reacts to replayed data from an explorer. Each data
 * packet goes to the base class's analysis and plotting. Explorer start and finish disable and
 * re-enable the view model, and the start also clears earlier results. The explorer's x-axis
 * window is copied to the parameter display, and a click on that display is sent back as a
 * SeekTime message through the instrument's digital sync input port. When the input stream layout
 * is set or changed, HandleAddPort rebuilds the ROI dictionary as a single entry keyed by the
 * array's serial. It keeps the old ROIs if the new hardware ids are the old ones shifted by a
 * constant offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Branelor.DataStream;
using Branelor.DeviceTools;
using Branelor.MeaConfigurations;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Streams;
using NorneMex.Core.Ports;

namespace MellaNo.BranelorOfflineSweepAnalyzer
{
    [NorneMex.Core.ExtensionDefinitions.BranelorExtensionMetadata(
        UniqueName = "OfflineSweepAnalyzer",
        Description = "Analyzes sweeps",
        DisplayName = "Sweep Analyzer",
        DeviceCategory = "None",
        PaletteCategory = "General",
        Guid = "6BC79EEE-C383-4475-8AE9-F8BD26FDC780",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "MellaNo",
        Author = "Sample Devices Ltd",
        Copyright = "(c) 2016 Sample Devices Ltd. All rights reserved.",
        Url = "http://www.sampledevices.example",
        IconImagePath = "Resources/BranelorOfflineSweepAnalyzerIcon.png"
        )]

    public class OfflineSweepAnalyzer: CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerBase
    {
        /// <summary>
        /// arrayIndex is ignored, and the ROIs of the first dictionary entry are returned. First()
        /// throws if the dictionary is empty. HandleAddPort always leaves exactly one entry once it
        /// has run with a non-null layout.
        /// </summary>
        public override Dictionary<int, List<BranelorDisplayControls.Common.Roi>> GetRois(int arrayIndex)
        {
            var roiPair = SweepAnalyzerSettings.RoiDictionary.First();
            
            return roiPair.Value.RoisPerChannel;
        }

        public OfflineSweepAnalyzer()
        {
            // This flag is set before anything else so that base-class logic consulting it already
            // sees an offline instrument.
            this.isOfflineInstrument = true;
            // The sync input port must exist before any parameter-display click arrives, because
            // OnEvtParameterDisplayPointClicked fetches it without checking for null.
            var syncChannelSettings = new SyncChannelSettings();
            this.InitSyncChannelSettings(syncChannelSettings);

            // Clicks on the zoomed parameter display are forwarded as seek requests, as handled in
            // OnEvtParameterDisplayPointClicked.
            this.sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SweepAnalyzerParameterZoomDisplayViewModel.evtParameterDisplayPointClicked += OnEvtParameterDisplayPointClicked;
        }

        protected override System.Windows.FrameworkElement LoadUI()
        {
            // The root gets the whole view model. The two child displays are then given their own
            // sub-view-models, overriding the inherited DataContext.
            var instrumentUI = new OfflineSweepAnalyzerUI { DataContext = this.sweepAnalyzerViewModel };
            ((System.Windows.FrameworkElement)instrumentUI.SweepAnalyzerDisplay).DataContext = this.sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel;
            ((System.Windows.FrameworkElement)instrumentUI.SweepAnalyzerParameterDisplay).DataContext = this.sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel;
            return instrumentUI;
        }

        protected override void HandleExplorerDataPacket(DataEventArgs data)
        {
            // Every packet is expected to be a DataSegmentEventArgs. Any other type makes the as
            // cast yield null, and the Segment access then throws.
            DataSegment<int> dataSegment = (data as DataSegmentEventArgs).Segment;
            
            base.AnalyzeAndPlotData(dataSegment);
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            // The view model stays disabled until HandleExplorerFinished. The clears below stop
            // results from a previous run from mixing with the new one.
            sweepAnalyzerViewModel.IsEnabled = false;
            sweepAnalyzerViewModel.sweepAnalyzerDisplayViewModel.ClearAllData();
            this.sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.ClearAllData();
            this.resultsPerChannel.Clear();
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Both bounds are divided by 1e6. For example, an offset of 2,000,000 and a range of
            // 500,000 give an x range of 2.0 to 2.5.
            this.sweepAnalyzerViewModel.SweepAnalyzerParameterDisplayViewModel.SetXAxisRange(
                                           evtExplorerXAxisPosition.Offset / 1e6,
                                           (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
        }

        protected override void HandleExplorerFinished()
        {
            sweepAnalyzerViewModel.IsEnabled = true;
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args,
                                                               EnStreamSettingsChangedAction changedAction,
                                                               out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Only Init, Add, SelectedArrayIndex and MultiwellLayout rebuild the ROIs. Every other
            // action changes nothing here.
            switch(changedAction)
            {
                case (EnStreamSettingsChangedAction.Init):
                case (EnStreamSettingsChangedAction.Add):
                case (EnStreamSettingsChangedAction.SelectedArrayIndex):
                case (EnStreamSettingsChangedAction.MultiwellLayout):
                    HandleAddPort(args.StreamSettings.MeaLayout, args.StreamSettings.SelectedArrayIndex);
                    break;
                case (EnStreamSettingsChangedAction.None):
                    break;
                case (EnStreamSettingsChangedAction.Remove):
                    break;
                case (EnStreamSettingsChangedAction.ClearStreams):
                    break;
                case (EnStreamSettingsChangedAction.PortCardinalitySettings):
                    break;
                case (EnStreamSettingsChangedAction.Update):
                    break;
                case (EnStreamSettingsChangedAction.SerializedLayout):
                    break;
                case EnStreamSettingsChangedAction.FixRoisUnchecked:
                    break;
            }


            // The base call always runs after the ROI rebuild and is what assigns the out
            // parameter notifyOutPort.
            base.HandleInPortStreamSettingsChanged(args, changedAction, out notifyOutPort, isFromDeserialize, deviceID);
        }

        void InitSyncChannelSettings(SyncChannelSettings syncChannelSettings)
        {
            // The port is registered first and then looked up again, so the settings object holds
            // the same port instance the registry returns.
            this.SyncPorts.AddSyncInPort(this, syncChannelSettings, SyncPort.EnSyncChannelType.DigitalBased, SyncPort.EnSyncPortType.Input);
            syncChannelSettings.SetOwnPort(this.SyncPorts.GetSyncInPort(syncChannelSettings));
        }

        void OnEvtParameterDisplayPointClicked(long time)
        {
            // Uses the parameterless lookup, so the message goes to whichever port that overload
            // returns, normally the one registered in the constructor.
            SyncPort syncPort = this.SyncPorts.GetSyncInPort();
            
            // The clicked time is sent unchanged as TimeRelative.
            SyncMessageEventArgs args = new SyncMessageEventArgs(syncPort, EnSyncMessageAction.SeekTime) { TimeRelative = time };

            syncPort.OnEvtInPortMessage(args);
        }

        void HandleAddPort(MeaLayout layout, int selectedIndex)
        {
            // A null layout leaves the existing ROI dictionary and layout flags untouched.
            if (layout == null)
            {
                return;
            }

            string serialNumber;
            List<int> hardwareIds;
            // There are three cases. For a multi-linear layout, the array name is used unless it
            // is a valid Me2100 headstage serial, in which case a fixed serial string and an empty
            // id list are used.
            if (layout.MultiWellInfo.MultiLinearLayoutInfo != null)
            {
                bool isMe2100Array = Me2100HeadstageSetting.IsValidMe2100HeadstageSerialNumber(layout.GetMultiwellArrayNameFromArrayIndex(selectedIndex));

                if (isMe2100Array == false)
                {
                    serialNumber = layout.GetMultiwellArrayNameFromArrayIndex(selectedIndex);
                    hardwareIds = layout.GetHardwareIDsForArray(selectedIndex);
                }
                else
                {
                    serialNumber = "DummySerial";
                    hardwareIds = new List<int>();
                }
            }
            else if (layout.GetNumberOfArrays() > 1)
            {
                serialNumber = layout.GetArrayNameFromArrayIndex(selectedIndex);
                hardwareIds = layout.GetHardwareIDsForArray(selectedIndex);
            }
            else
            {
                // For a single array, the MEA id and all available electrode hardware ids are
                // used.
                serialNumber = layout.MeaID;
                hardwareIds = layout.GetAvailableElectrodeHardwareIDs();
            }

            if (base.SweepAnalyzerSettings.RoiDictionary.Any())
            {
                var roiPair = base.SweepAnalyzerSettings.RoiDictionary.First();
                var roisPerChannels = roiPair.Value.RoisPerChannel;
                List<int> hardwareIdsOfRoiMap = roisPerChannels.Keys.ToList();

                // If the number of channels differs, the old ROIs cannot be paired up, so fresh
                // ROIs are generated for the new ids.
                if (hardwareIds.Count != hardwareIdsOfRoiMap.Count)
                {
                    base.SweepAnalyzerSettings.RoiDictionary = new Dictionary<string,CommonInstruments.CommonSweepAnalyzer.RoiMap> { { serialNumber, new CommonInstruments.CommonSweepAnalyzer.RoiMap { RoisPerChannel = CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerSettings.MakeRois(base.SweepAnalyzerSettings.NumberOfRois, hardwareIds) } } };
                }
                else
                {
                    // Sorting lets the ids be paired by position. The comparison below only
                    // detects a uniform shift of the sorted lists.
                    hardwareIds.Sort();
                    hardwareIdsOfRoiMap.Sort();
                    bool IsHardwareIdsShifted = true;
                    // For example, new ids 33..64 against old ids 1..32 give an offset of 32.
                    // Every pair then differs by 32, so the ROIs are carried over. If the ids are
                    // identical, the offset is 0 and the ROIs are kept as they are.
                    int offset = hardwareIds.Any() ? hardwareIds.First() - hardwareIdsOfRoiMap.First() : 0;
                    for (int i = 0;i<hardwareIds.Count;i++)
                    {
                        if(hardwareIds[i] - hardwareIdsOfRoiMap[i] != offset)
                        {
                            IsHardwareIdsShifted = false;
                            break;
                        }
                    }

                    if (IsHardwareIdsShifted)
                    {

                        // Each old ROI list is reused by reference under its shifted id, not
                        // copied.
                        var _RoisPerChannel = new Dictionary<int, List<BranelorDisplayControls.Common.Roi>>();
                        foreach (int hardwareId in hardwareIdsOfRoiMap)
                        {
                            _RoisPerChannel.Add(hardwareId + offset, roiPair.Value.RoisPerChannel[hardwareId]);
                        }

                        // The dictionary is replaced with a single entry under the new serial, so
                        // the previous key is dropped even when the ROIs are kept.
                        base.SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, CommonInstruments.CommonSweepAnalyzer.RoiMap> { { serialNumber, new CommonInstruments.CommonSweepAnalyzer.RoiMap { RoisPerChannel = _RoisPerChannel } } };
                    }
                    else
                    {
                        // Ids that do not form a uniform shift are treated like a new array, and
                        // default ROIs are generated.
                        base.SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, CommonInstruments.CommonSweepAnalyzer.RoiMap> { { serialNumber, new CommonInstruments.CommonSweepAnalyzer.RoiMap { RoisPerChannel = CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerSettings.MakeRois(base.SweepAnalyzerSettings.NumberOfRois, hardwareIds) } } };
                    }
                }
            }
            else
            {
                base.SweepAnalyzerSettings.RoiDictionary = new Dictionary<string, CommonInstruments.CommonSweepAnalyzer.RoiMap> { { serialNumber, new CommonInstruments.CommonSweepAnalyzer.RoiMap { RoisPerChannel = CommonInstruments.CommonSweepAnalyzer.SweepAnalyzerSettings.MakeRois(base.SweepAnalyzerSettings.NumberOfRois, hardwareIds) } } };
            }
            // These flags are recomputed on every non-null layout, whichever ROI branch ran.
            base.SweepAnalyzerSettings.IsMultiLinearLayout = layout.MultiWellInfo.MultiLinearLayoutInfo != null;
            base.SweepAnalyzerSettings.IsMultiWellLayout = layout.GetNumberOfArrays() > 1;
        }
    }
}
