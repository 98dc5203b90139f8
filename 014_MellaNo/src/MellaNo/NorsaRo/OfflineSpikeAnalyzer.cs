/*
 * Analyzes recorded spike timestamp packets and turns them into per-spike and per-bin parameter
 * traces, histograms, total spike counts and tab-separated text exports. Packets arrive on the
 * first timestamp in-port stream, go through the inherited analyzer, and the results are queued to
 * three display view models (instantaneous, binned, histogram) on the UI dispatcher. Every
 * analyzer lookup, display call and export line depends on timeStampIdToHwId, which is rebuilt
 * whenever the stream settings change. A playback run goes start/resume (reset everything,
 * optionally rewrite export headers), then one DoContinuousWork call per packet (count, display,
 * append export lines), then stop (flush pending bins, plot histograms, append histograms). A
 * separate explorer path analyzes and displays without counting or exporting, and a user-triggered
 * export writes a full report from whatever the displays currently hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;

using Microsoft.Win32;

using CommonInstruments.CommonSpikeAnalyzer;

using Branelor.DataStream;

using Branelor.DeviceTools;
using Branelor.MeaConfigurations;
using CaldaNor;

using GalteLio.Parameter;

using BranelorDisplayControls.SpikeAnalyzerOfflineDisplay;

using WelraTra.Helper;

using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments;
using NorneMex.Core.Instruments.Contracts;

namespace MellaNo.NorsaRo
{

    /// <summary>
    /// Metadata read by the hosting extension framework to list this instrument in the palette as
    /// an analyzer, with its unique name, identifier and display text.
    /// </summary>
    [BranelorExtensionMetadata(UniqueName = "OfflineSpikeAnalyzer",
                          Description = "Analyzes spikes",
                          DisplayName = "Spike Analyzer",
                          DeviceCategory = "None",
                          PaletteCategory = "Neuro",
                          Guid = "E609C2E0-7A82-4B92-87F7-B14B1BF9E770",
                          OperationMode = "Analyzer",
                          VersionMajor = 1,
                          VersionMinor = 0,
                          VersionPatchLevel = 0,
                          VersionBuild = "0",
                          ReleaseTag = "Public",
                          StatusTag = "Standard",
                          Cardinality = "Multiple",
                          BundleName = "MellaNo",
                          Author = "Example Lab Devices",
                          Copyright = "(c) 2016 Example Lab Devices. All rights reserved.",
                          Url = "http://www.labdevices.example",
                          IconImagePath = "Resources/BranelorSpikeAnalyzerIcon.png")]
    public class OfflineSpikeAnalyzer : SpikeAnalyzerBase, IDataExportInstrument
    {
        /// <summary>
        /// Owns the instantaneous, bin and histogram sub view models; created in the constructor,
        /// so it is set for the whole lifetime of the instrument.
        /// </summary>
        private readonly OfflineSpikeAnalyzerViewModel offlineSpikeAnalyzerViewModel;

        /// <summary>
        /// Serializes access to mapArrayIndexToFilename and the export files between header
        /// creation at resume, per-packet appends and the histogram append at stop.
        /// </summary>
        private readonly object testLock = new object();

        /// <summary>
        /// Default export directory, used only as a fallback whenever exportDataDirectory is null
        /// or empty.
        /// </summary>
        private string exportDataPath;
        /// <summary>
        /// Maps timestamp entity IDs to the hardware IDs of their active source channels; null
        /// until the first stream settings change builds it, and values are cast to int wherever
        /// they are used as display or count keys.
        /// </summary>
        private Dictionary<int, long> timeStampIdToHwId;
        /// <summary>
        /// Export target file per array index; null means per-packet and histogram exports write
        /// nothing.
        /// </summary>
        private Dictionary<int, string> mapArrayIndexToFilename;

        /// <summary>
        /// Spikes counted per hardware ID during one playback run; cleared at resume and handed to
        /// the display at stop.
        /// </summary>
        private readonly Dictionary<int, int> totalSpikeCounts;

        /// <summary>
        /// Largest packet end time seen since the last reset; long.MinValue is the sentinel for no
        /// packet with timestamps yet, which makes HandleMissingBins do nothing.
        /// </summary>
        private long upperValueOfTimeInterval;

        /// <summary>
        /// Directory of the last file chosen in a save dialog; it becomes the dialog's initial
        /// directory the next time.
        /// </summary>
        private string exportDataDirectory;

        /// <summary>
        /// Base export file name picked in SelectExportFile; null until a file is picked or after
        /// the dialog is cancelled, and while it stays set later resumes reuse it without asking
        /// again.
        /// </summary>
        private string exportFileName;

        public OfflineSpikeAnalyzer()
        {
            // Sets the inherited flag that marks this instance as an offline instrument.
            isOfflineInstrument = true;
            Settings = new SpikeAnalyzerSettings();

            // The view model keeps a reference back to this instrument; its export event runs
            // ExportMultiAnalyzerResults when the user asks for an export.
            offlineSpikeAnalyzerViewModel = new OfflineSpikeAnalyzerViewModel(this);
            offlineSpikeAnalyzerViewModel.EvtExportResults += ExportMultiAnalyzerResults;
            // Each display gets the display settings and parameter set of its own kind;
            // SetSettingsFromXmlString does not repeat these calls, the next
            // UpdateLayoutAndDisplaySettings does.
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SetDisplaySettings(SpikeAnalyzerSettings.SpikeAnalyzerDisplaySettings);
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SetDisplaySettings(SpikeAnalyzerSettings.SpikeAnalyzerBinDisplaySettings);
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AnalyzerParameters = SpikeAnalyzerSettings.AnalyzerParameters;
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AnalyzerParameters = SpikeAnalyzerSettings.AnalyzerBinParameters;

            totalSpikeCounts = new Dictionary<int, int>();

            // Starting with null makes the first export or dialog fall back to exportDataPath.
            exportDataDirectory = null;
        }

        /// <summary>
        /// Only stores the path; it is read lazily the next time exportDataDirectory is empty.
        /// </summary>
        public void SetExportDataPath(string pathToExportFiles)
        {
            exportDataPath = pathToExportFiles;
        }

        public void SetExportFileNameBase(string fileName)
        {
        }

        /// <summary>
        /// The incoming node wraps the settings element, so the first child node is taken and
        /// deserialized; for example "&lt;Outer&gt;&lt;Inner /&gt;&lt;/Outer&gt;" passes "&lt;Inner
        /// /&gt;" on.
        /// </summary>
        public override ResultTuple SetSettingsFromXmlString(string xmlSettingsNodeString, string pathToConfigFiles)
        {
            string xmlSettings = System.Xml.Linq.XElement.Parse(xmlSettingsNodeString).FirstNode.ToString();

            var result = SpikeAnalyzerSettings.FromXmlString(xmlSettings, out SpikeAnalyzerSettings deserializedSettings);
            // The deserialized settings are assigned whatever the result is, and the result is
            // returned to the caller unchanged.
            SpikeAnalyzerSettings = deserializedSettings;

            UserDefinedInstrumentName = SpikeAnalyzerSettings.UserDefinedName;

            if (offlineSpikeAnalyzerViewModel != null)
            {
                offlineSpikeAnalyzerViewModel.UserDefinedInstrumentName = SpikeAnalyzerSettings.UserDefinedName;
                // The bin time is passed to the view model here so the UI shows the deserialized
                // bin length.
                offlineSpikeAnalyzerViewModel.SetBinTime(SpikeAnalyzerSettings.BinTime);
            }
            return result;
        }

        /// <summary>
        /// Builds the view with the main view model as data context and binds each of the three
        /// display controls to its own sub view model.
        /// </summary>
        protected override FrameworkElement LoadUI()
        {
            var ui = new OfflineSpikeAnalyzerUI()
            {
                DataContext = offlineSpikeAnalyzerViewModel
            };

            ui.SpikeAnalyzerOfflineDisplay.DataContext = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel;
            ui.SpikeAnalyzerOfflineBinDisplay.DataContext = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel;
            ui.SpikeAnalyzerOfflineHistoDisplay.DataContext = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel;

            return ui;
        }

        protected override ResultTuple DoStartDataProcessing(StartDataProcessingEventArgs args)
        {
            // Start goes through the resume path with time 0, so a first start and a playback
            // restart share one reset sequence and both begin with display MaxTimestamp 0.
            DoResumeDataProcessing(0);
            return ResultTuple.CreateOkTuple();
        }

        protected override ResultTuple DoStopDataProcessing()
        {
            // Pending bins are flushed first so the bin display holds the trailing bins before the
            // histograms and totals are produced.
            HandleMissingBins();

            PlotHistograms();

            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SetTotalSpikeCounts(totalSpikeCounts);

            if (SpikeAnalyzerSettings.ExportAnalyzerResults)
            {
                // export the histograms at the end of the processing to make sure they contain all data
                ExportAnalyzerHistogramResults();
            }

            // Re-enables the UI that resume disabled for the duration of the run.
            offlineSpikeAnalyzerViewModel.IsEnabled = true;

            return ResultTuple.CreateOkTuple();
        }

        private void HandleMissingBins()
        {
            // Nothing is asked of the analyzer if no packet with timestamps arrived since the last
            // reset.
            if (upperValueOfTimeInterval != long.MinValue)
            {
                // The analyzer gets the latest packet end time and returns one bin event per
                // timestamp ID key.
                IDictionary<int, SpikeAnalyzerEvent> missingSpikes = analyzer.GetAnalyzerDataForMissingBins(upperValueOfTimeInterval);
                foreach (var missingSpike in missingSpikes)
                {
                    // Pairs each bin result with an empty instantaneous event;
                    // HandleAnalyzationResults skips events with no data, so only the bin display
                    // receives these values.
                    var missingSpikeAnalyzerEvent = new SpikeAnalyzerEvent(missingSpike.Key, new List<SpikeAnalyzerData>());
                    HandleAnalyzationResults(missingSpikeAnalyzerEvent, missingSpike.Value);
                }
            }
        }

        // Show histograms. Data should exist in the SpikeAnalyzerAlgorithm class
        private void PlotHistograms()
        {
            // The column width comes from the static field of the algorithm class, the same value
            // AppendSpikeAnalyzerHistograms uses to label export intervals.
            var histogramColumnWidthInMicroSecs = SpikeAnalyzerAlgorithm.histogramColumnWidthInMicroSecs;
            var histograms = analyzer.GetHistograms();

            // The lambda reads timeStampIdToHwId when it runs on the dispatcher, so it sees the
            // map current at that moment.
            UIAction.BeginInvoke(() =>
            {
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.PlotHistograms(timeStampIdToHwId,
                    histogramColumnWidthInMicroSecs,
                    histograms);
            });
        }

        protected override ResultTuple DoSuspendDataProcessing()
        {
            // Suspending keeps all state; nothing has to be stopped because packets simply stop
            // arriving.
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Discards all earlier results and starts over; the timestamp only sets the displays'
        /// initial MaxTimestamp, converted from nanoseconds to microseconds with integer division
        /// (5,000,000,000 ns gives 5,000,000 µs).
        /// </summary>
        protected override ResultTuple DoResumeDataProcessing(long currentTimeStampInNanoSeconds)
        {
            // The UI stays disabled until DoStopDataProcessing re-enables it.
            offlineSpikeAnalyzerViewModel.IsEnabled = false;
            // Cleared on the calling thread at once, while the display's copy of the counts is
            // cleared later through the dispatcher.
            totalSpikeCounts.Clear();

            UIAction.BeginInvoke(() =>
            {
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ClearTotalSpikeCounts();
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ClearAllData();
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.ClearAllData();
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.MaxTimestamp = currentTimeStampInNanoSeconds / 1000;
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.MaxTimestamp = currentTimeStampInNanoSeconds / 1000;
            });

            // Order matters: settings first, then Reset, then a first-bin start of 0 ns, so
            // playback bins always start at time zero, unlike the explorer path, which starts them
            // at its own start time.
            analyzer.SetSettings(SpikeAnalyzerSettings);
            analyzer.Reset();
            var firstBinTimeStampNs = 0L;
            analyzer.SetStartTimeForFirstBin(firstBinTimeStampNs);

            // Queued after the first batch, so the histogram display is cleared after the other
            // displays.
            UIAction.BeginInvoke(() =>
            {
                offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.ClearAllData();
            });

            // Back to the sentinel so a run without timestamp packets requests no missing bins at
            // stop.
            upperValueOfTimeInterval = long.MinValue;

            // export results at the playback restart in order to delete the former values
            if (SpikeAnalyzerSettings.ExportAnalyzerResults)
            {
                // If no export file has been chosen yet, this opens the save dialog; a cancel
                // leaves mapArrayIndexToFilename null, which silences every export write of this
                // run.
                ExportAnalyzerResults();
            }

            return ResultTuple.CreateOkTuple();
        }

        protected override void DoContinuousWork(DataEventArgs dataEventArgs)
        {
            // We need to ignore this packets since a playback restart may clear all
            // the internal collections/lists before. If packets are not ignored we get a NullReferenceException
            if (GetInPortStreamSettings() == null)
            {
                return;
            }
            if (IsDataAcquisitionCanceled)
            {
                return;
            }

            // A stop packet only tells the progress handler that this stream has finished; it
            // carries nothing to analyze.
            if (dataEventArgs is StopPacketEventsArgs stopPacketEventArgs)
            {
                var id = GetInPortStreamSettings().StreamID;
                progressHandler.SetStreamFinished(id);
                return;
            }
            // Packets without any timestamps are dropped before analysis, so they neither move
            // upperValueOfTimeInterval nor write export lines.
            var spikeTimestampsEventArgs = dataEventArgs as SpikeTimestampsEventArgs;
            if (!spikeTimestampsEventArgs.Timestamp.TimeStamps.Any())
            {
                return;
            }
            analyzer.AnalyzeSpikes(spikeTimestampsEventArgs, out SpikeAnalyzerEvent spikeAnalyzerEvent, out SpikeAnalyzerEvent spikeAnalyzerEventBin);
            // Only spikes of mapped IDs are counted, keyed by hardware ID; two packets with 3 and
            // 5 spikes on the same channel leave a total of 8.
            if (spikeAnalyzerEvent.AnalyzerData.Count > 0 && timeStampIdToHwId.TryGetValue(spikeAnalyzerEvent.ID, out long hwid))
            {
                if (totalSpikeCounts.ContainsKey((int)hwid))
                {
                    totalSpikeCounts[(int)hwid] += spikeAnalyzerEvent.AnalyzerData.Count;
                }
                else
                {
                    totalSpikeCounts[(int)hwid] = spikeAnalyzerEvent.AnalyzerData.Count;
                }
            }
            HandleAnalyzationResults(spikeAnalyzerEvent, spikeAnalyzerEventBin);
            // Keeps the largest packet end time for the missing-bin flush at stop.
            if (upperValueOfTimeInterval < spikeTimestampsEventArgs.Timestamp.To)
            {
                upperValueOfTimeInterval = spikeTimestampsEventArgs.Timestamp.To;
            }
            if (SpikeAnalyzerSettings.ExportAnalyzerResults)
            {
                // Appends this packet's lines to the export file that ExportAnalyzerResults
                // registered at resume.
                ExportPacketAnalyzerDataToFile(spikeAnalyzerEvent, spikeAnalyzerEventBin);
            }
        }

        // handle the results accordingly => means visulaize!
        private void HandleAnalyzationResults(SpikeAnalyzerEvent spikeAnalyzerEvent, SpikeAnalyzerEvent spikeAnalyzerEventBin)
        {
            if (spikeAnalyzerEvent != null && spikeAnalyzerEvent.AnalyzerData.Count > 0)
            {
                UIAction.BeginInvoke(() =>
                {
                    if (timeStampIdToHwId.TryGetValue(spikeAnalyzerEvent.ID, out long hwid))
                    {
                        offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AddParameterData((int)hwid, spikeAnalyzerEvent.AnalyzerData);
                        // Extends the visible range in 100 ms steps once data goes past it: with
                        // integer microsecond timestamps, a last spike at 1,234,567 µs gives 12 ×
                        // 100,000 + 100,000 = 1,300,000 µs.
                        if (offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.MaxTimestamp < spikeAnalyzerEvent.AnalyzerData.Last().timestamp)
                        {
                            const int widthIntervallMicroSec = 100000;   //100 millisec
                            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.MaxTimestamp = (spikeAnalyzerEvent.AnalyzerData.Last().timestamp / widthIntervallMicroSec) * widthIntervallMicroSec + widthIntervallMicroSec;
                        }
                    }
                });
            }
            if (spikeAnalyzerEventBin != null && spikeAnalyzerEventBin.AnalyzerData.Count > 0)
            {
                UIAction.BeginInvoke(() =>
                {
                    if (timeStampIdToHwId.TryGetValue(spikeAnalyzerEventBin.ID, out long hwid))
                    {
                        offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData((int)hwid, spikeAnalyzerEventBin.AnalyzerData);
                        // Same stepwise range growth for the bin display, based on the last bin
                        // timestamp.
                        if (offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.MaxTimestamp < spikeAnalyzerEventBin.AnalyzerData.Last().timestamp)
                        {
                            const int widthIntervallMicroSec = 100000;   //100 millisec
                            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.MaxTimestamp = (spikeAnalyzerEventBin.AnalyzerData.Last().timestamp / widthIntervallMicroSec) * widthIntervallMicroSec + widthIntervallMicroSec;
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Explorer packets are analyzed and displayed only: no spike totals, no export lines and
        /// no MaxTimestamp growth.
        /// </summary>
        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            var data = dataEventArgs as SpikeTimestampsEventArgs;

            if (data.Timestamp.TimeStamps.Length != 0)
            {
                analyzer.AnalyzeSpikes(data, out SpikeAnalyzerEvent spikeAnalyzerEvent, out SpikeAnalyzerEvent spikeAnalyzerEventBin);

                HandleExplorerAnalyzationResults(spikeAnalyzerEvent, spikeAnalyzerEventBin);
            }

            // The end time is still tracked so HandleExplorerFinished can flush the pending bins.
            if (data.Timestamp.TimeStamps.Any() && upperValueOfTimeInterval < data.Timestamp.To)
            {
                upperValueOfTimeInterval = data.Timestamp.To;
            }
        }

        /// <summary>
        /// Looks up the hardware ID before dispatching and captures it; both events are
        /// dereferenced without null checks, so this relies on AnalyzeSpikes always setting both
        /// out values.
        /// </summary>
        private void HandleExplorerAnalyzationResults(SpikeAnalyzerEvent spikeAnalyzerEvent, SpikeAnalyzerEvent spikeAnalyzerEventBin)
        {
            if (spikeAnalyzerEvent.AnalyzerData.Count > 0 && timeStampIdToHwId.TryGetValue(spikeAnalyzerEvent.ID, out long hwid))
            {
                UIAction.BeginInvoke(() =>
                {
                    offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AddParameterData((int)hwid, spikeAnalyzerEvent.AnalyzerData);
                });
            }
            if (spikeAnalyzerEventBin.AnalyzerData.Count > 0 && timeStampIdToHwId.TryGetValue(spikeAnalyzerEventBin.ID, out long hwidBin))
            {
                UIAction.BeginInvoke(() =>
                {
                    offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AddParameterData((int)hwidBin, spikeAnalyzerEventBin.AnalyzerData);
                });
            }
        }

        /// <summary>
        /// Resets the analyzer and the two trace displays for an explorer pass and starts the bins
        /// at the given start time; the histogram display, totalSpikeCounts and export files are
        /// left as they are.
        /// </summary>
        protected override void HandleExplorerStarted(long startTime)
        {
            offlineSpikeAnalyzerViewModel.IsEnabled = false;
            analyzer.SetSettings(SpikeAnalyzerSettings);
            analyzer.Reset();
            upperValueOfTimeInterval = long.MinValue;
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ClearAllData();
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.ClearAllData();
            analyzer.SetStartTimeForFirstBin(startTime);
        }

        protected override void HandleExplorerFinished()
        {
            // Same flush and histogram sequence as stop, but without spike totals or histogram
            // export.
            HandleMissingBins();
            PlotHistograms();
            offlineSpikeAnalyzerViewModel.IsEnabled = true;
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            // Offset and range are divided by 1e6, the factor that also turns microsecond
            // timestamps into seconds in the export; an offset of 2,000,000 and a range of 500,000
            // give an axis from 2.0 to 2.5.
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1e6, (evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1e6);
        }

        // map the ids of the timestamp entities to the hardware ids of their active source channels
        private void UpdateTimeStampIdToHwIdMap()
        {
            // A fresh, empty map is assigned before the early return, so later lookups find no
            // entries instead of a null map.
            timeStampIdToHwId = new Dictionary<int, long>();
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();

            if (inPortStreamSettings?.ChannelStateMap == null)
            {
                return;
            }

            Dictionary<int, ChannelStateMap.EnChannelState> channelIDs = inPortStreamSettings.ChannelStateMap.ChannelIDs;
            // The info stream of a timestamp port is expected to be a timestamp info stream whose
            // entities carry their source channels.
            Dictionary<int, InfoTimeStamp> timeStampInfos = (inPortStreamSettings.InfoStream as InfoStreamTimeStamp).Entities.GetItems();

            foreach (var channel in channelIDs)
            {
                if (channel.Value == ChannelStateMap.EnChannelState.Active)
                {
                    int hardwareID = channel.Key;
                    foreach (var timeStampInfo in timeStampInfos)
                    {
                        if (hardwareID == timeStampInfo.Value.SourceChannels.First().Value.ID)
                        {
                            timeStampIdToHwId.Add(timeStampInfo.Value.ID, hardwareID);
                        }
                    }
                }
            }
        }

        public override void HandleInPortStreamSettingsChanged(StreamSettingsChangedEventArgs args, EnStreamSettingsChangedAction changedAction, out bool notifyOutPort, bool isFromDeserialize, DeviceID deviceID)
        {
            // Each case first copies the incoming state into the in-port settings, then refreshes
            // layout and displays, rebuilds the ID map and finally the analyzers, because
            // UpdateAnalyzers reads the freshly built map.
            switch (changedAction)
            {
                case EnStreamSettingsChangedAction.Added:
                    UpdateChannelStateMap(args);
                    UpdateInfoStream(args);
                    UpdateLayoutAndDisplaySettings(true);
                    UpdateTimeStampIdToHwIdMap();
                    UpdateAnalyzers();
                    // Registers the new stream so the progress handler can track it until its stop
                    // packet.
                    progressHandler.AddStream(args.StreamSettings);
                    break;
                case EnStreamSettingsChangedAction.Changed:
                    UpdateChannelStateMap(args);
                    UpdateMeaLayout(args);
                    UpdateInfoStream(args);
                    UpdateLayoutAndDisplaySettings(true);
                    UpdateTimeStampIdToHwIdMap();
                    UpdateAnalyzers();
                    progressHandler.UpdateDoesNotSendProgress(args.StreamSettings.StreamID, args.StreamSettings.DoesNotSendProgress);
                    break;
                case EnStreamSettingsChangedAction.Removed:
                    // Only the progress handler forgets the stream; the map and the analyzers stay
                    // as they are.
                    progressHandler.RemoveStream(args.StreamSettings.StreamID);
                    break;
                case EnStreamSettingsChangedAction.ChannelStateMapChanged:
                    UpdateChannelStateMap(args);
                    UIAction.BeginInvoke(() =>
                    {
                        // Displays are reset because the set of active channels, and so their
                        // traces, may have changed.
                        offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.ResetDisplays();
                        offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.ResetDisplays();
                    });
                    UpdateTimeStampIdToHwIdMap();
                    UpdateAnalyzers();
                    break;
                case EnStreamSettingsChangedAction.InfoStreamChanged:
                    UpdateInfoStream(args);
                    break;
                case EnStreamSettingsChangedAction.MeaLayoutChanged:
                    // Unlike UpdateChannelStateMap, which merges into the existing map, a new
                    // layout replaces the stored map with a fresh copy before the selection is
                    // applied.
                    List<StreamSettings> streamSettings = FindInPortStreamSettings(args);
                    if (args.StreamSettings.ChannelStateMap == null)
                    {
                        streamSettings[0].ChannelStateMap = null;
                    }
                    else
                    {
                        streamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
                        streamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
                    }
                    UpdateMeaLayout(args);
                    UpdateInfoStream(args);
                    UpdateLayoutAndDisplaySettings(true);
                    UpdateTimeStampIdToHwIdMap();
                    UpdateAnalyzers();
                    break;
                case EnStreamSettingsChangedAction.SelectedArrayIndexChanged:
                    FindInPortStreamSettings(args)[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
                    // A new selected array only changes which array is shown, so the layout is
                    // refreshed with layoutChanged false and the map and analyzers are kept.
                    UpdateLayoutAndDisplaySettings(false);
                    break;
            }

            // Every change is passed on to the out-port.
            notifyOutPort = true;
        }

        /// <summary>
        /// Matches in-port stream settings by stream GUID; callers index the result at 0, so they
        /// expect at least one match.
        /// </summary>
        private List<StreamSettings> FindInPortStreamSettings(StreamSettingsChangedEventArgs args)
        {
            return Ports.GetDataInPort(EnStreamType.TimeStamp).InPortStreamSettings.FindAll(settings => settings.StreamID.Guid.Equals(args.StreamSettings.StreamID.Guid));
        }

        private void UpdateAnalyzers()
        {
            // One analyzer per mapped timestamp ID, so only entities on active channels are
            // analyzed.
            analyzer.Clear();
            foreach (int timeStampId in timeStampIdToHwId.Keys)
            {
                analyzer.AddAnalyzer(timeStampId);
            }
        }

        /// <summary>
        /// Merges the incoming channel states into the stored map: a null incoming map clears it, a
        /// missing stored map starts as a copy, and the incoming selection is then applied.
        /// </summary>
        private void UpdateChannelStateMap(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> streamSettings = FindInPortStreamSettings(args);

            if (args.StreamSettings.ChannelStateMap == null)
            {
                streamSettings[0].ChannelStateMap = null;
                return;
            }
            if (streamSettings[0].ChannelStateMap == null)
            {
                streamSettings[0].ChannelStateMap = args.StreamSettings.ChannelStateMap.Copy();
            }
            streamSettings[0].ChannelStateMap.GenerateMapWithSelection(args.StreamSettings.ChannelStateMap);
        }

        private void UpdateInfoStream(StreamSettingsChangedEventArgs args)
        {
            List<StreamSettings> streamSettings = FindInPortStreamSettings(args);
            // The selected array index travels with the info stream, so both are taken over
            // together.
            streamSettings[0].SelectedArrayIndex = args.StreamSettings.SelectedArrayIndex;
            // The stored info stream is replaced by the result of Copy on the incoming one.
            streamSettings[0].InfoStream = args.StreamSettings.InfoStream.Copy();
        }

        private void UpdateMeaLayout(StreamSettingsChangedEventArgs args)
        {
            FindInPortStreamSettings(args)[0].MeaLayout = args.StreamSettings.MeaLayout;
        }

        private void UpdateLayoutAndDisplaySettings(bool layoutChanged)
        {
            // Without stored settings or a layout there is nothing to lay out, so the displays
            // keep their current settings.
            if (GetInPortStreamSettings() == null || GetInPortStreamSettings().MeaLayout == null)
            {
                return;
            }

            StreamSettings inPortStreamSettings = GetInPortStreamSettings();
            SetLayout(layoutChanged, inPortStreamSettings.SelectedArrayIndex);
            // The displays receive the current settings again, which also picks up settings loaded
            // by SetSettingsFromXmlString.
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SetDisplaySettings(SpikeAnalyzerSettings.SpikeAnalyzerDisplaySettings);
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.AnalyzerParameters = SpikeAnalyzerSettings.AnalyzerParameters;
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SetDisplaySettings(SpikeAnalyzerSettings.SpikeAnalyzerBinDisplaySettings);
            offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.AnalyzerParameters = SpikeAnalyzerSettings.AnalyzerBinParameters;
        }

        /// <summary>
        /// This instrument works only on the first stream of the timestamp in-port; null means no
        /// stream is connected yet.
        /// </summary>
        private StreamSettings GetInPortStreamSettings()
        {
            DataInPort dataInPort = Ports.GetDataInPort(EnStreamType.TimeStamp);

            if (dataInPort.InPortStreamSettings.Count <= 0)
            {
                return null;
            }
            return dataInPort.InPortStreamSettings[0];
        }

        /// <summary>
        /// Fills in the layout from the current in-port settings and forwards to the overload
        /// below.
        /// </summary>
        private void SetLayout(bool layoutChanged, int selectedArrayIndex)
        {
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();
            SetLayout(layoutChanged, selectedArrayIndex, inPortStreamSettings.MeaLayout);
        }

        private void SetLayout(bool layoutChanged, int selectedArrayIndex, MeaLayout meaLayout)
        {
            offlineSpikeAnalyzerViewModel.SetLayout(layoutChanged, selectedArrayIndex, meaLayout);
        }

        // prepare the export files for the analyzer results
        private void ExportAnalyzerResults()
        {
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();

            // The directory fallback runs before the layout check, so it is set even when no
            // layout exists yet.
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = exportDataPath;
            }

            if (inPortStreamSettings?.MeaLayout == null)
            {
                return;
            }

            // the file is chosen on the UI path (when the export is switched on); ask there if it has not been chosen yet
            if (exportFileName == null)
            {
                UIAction.Invoke(SelectExportFile);
            }

            // anaholic code section pattern
            lock (testLock) // post: lock released 
            {
                if (exportFileName != null)
                {
                    mapArrayIndexToFilename = new Dictionary<int, string>();

                    if (IsMultiWell(inPortStreamSettings.MeaLayout))
                    {
                        GenerateHeaderForExportData(exportFileName, inPortStreamSettings, inPortStreamSettings.SelectedArrayIndex);
                    }
                    else
                    {
                        for (int i = 0; i < inPortStreamSettings.MeaLayout.GetNumberOfArrays(); i++)
                        {
                            GenerateHeaderForExportData(exportFileName, inPortStreamSettings, i);
                        }
                    }
                }
                else
                {
                    // A null map makes every per-packet and histogram export of this run write
                    // nothing.
                    mapArrayIndexToFilename = null;
                }
            }
        }

        /// <summary>
        /// Lets the user choose the file the analyzer results are exported to (UI path); the processing writes to it.
        /// </summary>
        public void SelectExportFile()
        {
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = exportDataPath;
            }

            var fileDialog = new SaveFileDialog()
            {
                DefaultExt = ".txt",
                Filter = "Spike Analyzer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory,
                OverwritePrompt = false,
            };

            // ShowDialog returns a nullable bool, and only true counts as a confirmed choice.
            if (fileDialog.ShowDialog() == true)
            {
                exportFileName = fileDialog.FileName;
                exportDataDirectory = Path.GetDirectoryName(fileDialog.FileName);
            }
            else
            {
                // A cancel clears any earlier choice, so the next resume asks again.
                exportFileName = null;
            }
        }

        /// <summary>
        /// Writes the description, a column header row and a unit row to the file for one array,
        /// then registers the file for per-packet appends.
        /// </summary>
        private void GenerateHeaderForExportData(string exportFileName, StreamSettings SelectedDataInPortSettings, int arrayIndex)
        {
            string fileName = GetFileNameForArray(exportFileName, SelectedDataInPortSettings.MeaLayout, arrayIndex);

            // If the user keeps an existing file, nothing is written, but the file is still
            // registered below, so new lines are appended to the old content.
            if (PromptForFileOverwrite(fileName))
            {
                var stringBuilder = new StringBuilder();

                AppendSpikeAnalyzerAsciiFileDescription(stringBuilder);

                // Columns are Channel, t, then one per EnAllSpikeAnalyzerParameter in enum order;
                // per-packet lines fill columns by position, so that order decides which header
                // each value falls under.
                string headlineParameters = "Channel\tt\t";
                foreach (EnAllSpikeAnalyzerParameter spikeAnalyzerParameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)))
                {
                    headlineParameters += GetExportStringFromDescriptor(spikeAnalyzerParameter).NameForExport + "\t";
                }
                stringBuilder.AppendLine(headlineParameters);
                // The unit row leaves the channel column empty and gives the time column seconds.
                string unitForParameters = "\t[s]\t";
                // parameters that do not have a unit in OptInteractiveApp but have one here
                foreach (EnAllSpikeAnalyzerParameter spikeAnalyzerParameter in Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)))
                {
                    unitForParameters += "[" + GetExportStringFromDescriptor(spikeAnalyzerParameter).UnitForExport + "]\t";
                }
                stringBuilder.AppendLine(unitForParameters);

                // Without the append flag the writer replaces any existing content, which removes
                // the values of the previous run.
                using (var file = new StreamWriter(fileName))
                {
                    file.Write(stringBuilder.ToString());
                }
            }

            // The map is new for each ExportAnalyzerResults call and each array index is visited
            // once, so Add never meets a duplicate key.
            mapArrayIndexToFilename.Add(arrayIndex, fileName);
        }

        /// <summary>
        /// Appends one line per spike and one per bin to the file of the array that owns the
        /// event's channel.
        /// </summary>
        private void ExportPacketAnalyzerDataToFile(SpikeAnalyzerEvent spikeAnalyzerEvent, SpikeAnalyzerEvent spikeAnalyzerEventBin)
        {
            // anaholic code section pattern
            lock (testLock) // post: lock released 
            {
                if (mapArrayIndexToFilename != null)
                {
                    var stringBuilder = new StringBuilder();

                    // The indexer expects the event ID to be in the map.
                    long hwid = (long)timeStampIdToHwId[spikeAnalyzerEvent.ID];
                    int arrayindex = GetInPortStreamSettings().MeaLayout.GetArrayFromHardwareID((int)hwid);

                    // Arrays without a registered file, such as the wells that were not selected
                    // in a multi-well layout, are skipped.
                    if (mapArrayIndexToFilename.TryGetValue(arrayindex, out string fileName))
                    {
                        foreach (var spike in spikeAnalyzerEvent.AnalyzerData)
                        {
                            string line = GetInPortStreamSettings().MeaLayout.GetElectrodeFromHardwareID((int)hwid).Name + "\t";

                            // Microseconds become seconds with five decimals, so 1,234,567 µs is
                            // written as 1.23457; the current culture decides the decimal
                            // separator.
                            line += (spike.timestamp / 1e6).ToString("F5") + "\t";
                            // Each value is divided by its descriptor's conversion factor and
                            // formatted with its precision; for example a factor of 1000 and
                            // precision 2 turn 12,500 into 12.50.
                            double factor = GetExportStringFromDescriptor(EnSpikeAnalyzerParameter.Isi).ConversionFactorForExport;
                            line += (spike.isi / factor).ToString("F" + GetExportStringFromDescriptor(EnSpikeAnalyzerParameter.Isi).Precision) + "\t";
                            factor = GetExportStringFromDescriptor(EnSpikeAnalyzerParameter.Frequency).ConversionFactorForExport;
                            line += (spike.frequency / factor).ToString("F" + GetExportStringFromDescriptor(EnSpikeAnalyzerParameter.Frequency).Precision) + "\t";

                            stringBuilder.AppendLine(line);
                        }
                        foreach (var data in spikeAnalyzerEventBin.AnalyzerData)
                        {
                            string line = GetInPortStreamSettings().MeaLayout.GetElectrodeFromHardwareID((int)hwid).Name + "\t";

                            // The double tab leaves the ISI column empty, so the bin values move
                            // into the columns after it.
                            line += (data.timestamp / 1e6).ToString("F5") + "\t\t";
                            double factor = GetExportStringFromDescriptor(EnSpikeAnalyzerBinParameter.Frequency).ConversionFactorForExport;
                            line += (data.frequency / factor).ToString("F" + GetExportStringFromDescriptor(EnSpikeAnalyzerParameter.Frequency).Precision) + "\t";
                            factor = GetExportStringFromDescriptor(EnSpikeAnalyzerBinParameter.Number).ConversionFactorForExport;
                            line += (data.number / factor).ToString("F" + GetExportStringFromDescriptor(EnSpikeAnalyzerBinParameter.Number).Precision) + "\t";

                            stringBuilder.AppendLine(line);
                        }


                        // The append flag keeps the header and the lines of earlier packets.
                        using (var file = new StreamWriter(fileName, true))
                        {
                            file.Write(stringBuilder.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Run at stop: appends the histogram section to each registered array file that has at
        /// least one active channel.
        /// </summary>
        private void ExportAnalyzerHistogramResults()
        {
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();

            if (inPortStreamSettings?.MeaLayout != null)
            {
                // anaholic code section pattern
                lock (testLock) // post: lock released 
                {
                    for (int arrayIndex = 0; arrayIndex < inPortStreamSettings.MeaLayout.GetNumberOfArrays(); arrayIndex++)
                    {
                        IList<MeaElectrode> sortedChannelsIDs = GetActiveChannelsFromPacket(
                            inPortStreamSettings.ChannelStateMap,
                            inPortStreamSettings.MeaLayout,
                            arrayIndex
                        );

                        // Arrays with no active channels are skipped, which also keeps
                        // AppendSpikeAnalyzerHistograms from calling First on an empty list.
                        if (sortedChannelsIDs.Count > 0 && mapArrayIndexToFilename != null && mapArrayIndexToFilename.TryGetValue(arrayIndex, out string fileName))
                        {
                            var stringBuilder = new StringBuilder();

                            AppendSpikeAnalyzerHistograms(sortedChannelsIDs, stringBuilder);
                            using (var file = new StreamWriter(fileName, true))
                            {
                                file.Write(stringBuilder.ToString());
                            }
                        }
                    }
                }
            }
        }

        // handle the export by user request here
        private void ExportMultiAnalyzerResults()
        {
            StreamSettings inPortStreamSettings = GetInPortStreamSettings();

            if (inPortStreamSettings?.MeaLayout == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(exportDataDirectory))
            {
                exportDataDirectory = exportDataPath;
            }
            var fileDialog = new SaveFileDialog
            {
                DefaultExt = ".txt",
                Filter = "Spike Analyzer ASCII Export (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = exportDataDirectory,
                OverwritePrompt = false,
            };
            bool? dialogResult = fileDialog.ShowDialog();

            // Only a confirmed dialog exports, and the chosen directory is remembered for the next
            // dialog.
            if (dialogResult == true)
            {
                exportDataDirectory = Path.GetDirectoryName(fileDialog.FileName);

                if (IsMultiWell(inPortStreamSettings.MeaLayout))
                {
                    UserExportFileForArray(fileDialog.FileName, inPortStreamSettings, inPortStreamSettings.SelectedArrayIndex);
                }
                else
                {
                    for (int i = 0; i < inPortStreamSettings.MeaLayout.GetNumberOfArrays(); i++)
                    {
                        UserExportFileForArray(fileDialog.FileName, inPortStreamSettings, i);
                    }
                }
            }
        }

        /// <summary>
        /// A layout counts as multi-well when it carries multi-linear layout information.
        /// </summary>
        private bool IsMultiWell(MeaLayout currentLayout)
        {
            return currentLayout.MultiWellInfo.MultiLinearLayoutInfo != null;

        }

        /// <summary>
        /// Sections are written in the order description, instantaneous parameters, binned
        /// parameters, histograms, numerical results, and the file is written only after all of
        /// them are built.
        /// </summary>
        private void UserExportFileForArray(string fileName, StreamSettings selectedDataInPortSettings, int arrayIndex)
        {
            fileName = GetFileNameForArray(fileName, selectedDataInPortSettings.MeaLayout, arrayIndex);

            if (PromptForFileOverwrite(fileName))
            {
                var stringBuilder = new StringBuilder();

                AppendSpikeAnalyzerAsciiFileDescription(stringBuilder);

                IList<MeaElectrode> sortedChannelsIDs = GetActiveChannelsFromPacket(
                    selectedDataInPortSettings.ChannelStateMap,
                    selectedDataInPortSettings.MeaLayout,
                    arrayIndex
                );

                if (sortedChannelsIDs.Count > 0)
                {
                    AppendSpikeAnalyzerResultsData(sortedChannelsIDs, stringBuilder);
                    AppendSpikeAnalyzerBinnedData(sortedChannelsIDs, stringBuilder);
                }
                else
                {
                    // With no active channels nothing is written, so an existing file stays
                    // untouched even after the overwrite was confirmed.
                    return;
                }

                AppendSpikeAnalyzerHistograms(sortedChannelsIDs, stringBuilder);
                AppendSpikeAnalyzerNumericalResults(sortedChannelsIDs, stringBuilder);

                using (var file = new StreamWriter(fileName))
                {
                    file.Write(stringBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Writes a fixed title line followed by an empty line.
        /// </summary>
        private static void AppendSpikeAnalyzerAsciiFileDescription(StringBuilder stringBuilder)
        {
            //When adding or modifing description make sure to also update the sdk function CsdShowAnalyzerHistogram (Wfsdkxw.cpp)
            string fileDescription = "SolneNor Experimenter Spike Analyzer ASCII Export";

            stringBuilder.AppendLine(fileDescription);
            stringBuilder.AppendLine();
        }

        /// <summary>
        /// True when the file does not exist yet or the user confirms replacing it in a modal
        /// message box.
        /// </summary>
        private static bool PromptForFileOverwrite(string fileName)
        {
            return !File.Exists(fileName) || MessageBox.Show("'" + fileName + "' already exists.\nDo you want to replace it?", "Save As", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Writes one block per electrode: a row with the electrode name repeated once per
        /// parameter, the parameter names, the units, then one row per point of its trace.
        /// </summary>
        private void AppendSpikeAnalyzerResultsData(IList<MeaElectrode> sortedChannelsIDs, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Instantaneous Parameters:");
            stringBuilder.AppendLine(string.Empty);

            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                //Write Name of Electrode into Headline
                string headline = "t\t";
                string headlineForChannel = electrode.Name;
                foreach (EnSpikeAnalyzerParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
                {
                    headline += headlineForChannel + "\t";
                }
                stringBuilder.AppendLine(headline);

                //Write Parameter Names into Headline
                string headlineParameter = "\t";
                foreach (EnSpikeAnalyzerParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
                {
                    headlineParameter += GetExportStringFromDescriptor(param).NameForExport + "\t";
                }
                stringBuilder.AppendLine(headlineParameter);

                //Write Parameter Units into Headline
                string unitForParameter = "[s]\t";
                foreach (EnSpikeAnalyzerParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerParameter)))
                {
                    unitForParameter += "[" + GetExportStringFromDescriptor(param).UnitForExport + "]\t";
                }
                stringBuilder.AppendLine(unitForParameter);

                //Write Data to line
                SpikeAnalyzerTraceDisplayViewModel traceViewModel = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);
                // Electrodes without a trace view model get only their header rows.
                if (traceViewModel != null)
                {
                    // The row count comes from the first series and every parameter series is
                    // indexed with it, so all series of a trace must hold at least as many points.
                    for (int i = 0; i < traceViewModel.RenderableSeriesViewModels[0].DataSeries.Count; i++)
                    {
                        string line = string.Empty;
                        line += ((double)traceViewModel.RenderableSeriesViewModels[0].DataSeries.XValues[i]).ToString("F5") + "\t";

                        Array enumValues = Enum.GetValues(typeof(EnSpikeAnalyzerParameter));

                        for (int j = 0; j < enumValues.Length; j++)
                        {
                            double factor = GetExportStringFromDescriptor((EnSpikeAnalyzerParameter)enumValues.GetValue(j)).ConversionFactorForExport;
                            // The enum value cast to int selects the series, so
                            // EnSpikeAnalyzerParameter values must match the order of the trace's
                            // series.
                            line += ((double)traceViewModel.RenderableSeriesViewModels[(int)enumValues.GetValue(j)].DataSeries.YValues[i] / factor).ToString("F" + GetExportStringFromDescriptor((EnSpikeAnalyzerParameter)enumValues.GetValue(j)).Precision) + "\t";
                        }

                        stringBuilder.AppendLine(line);
                    }
                }

                stringBuilder.AppendLine(string.Empty);
            }
        }

        /// <summary>
        /// Writes one wide table: a time column, then one column per electrode and bin parameter,
        /// in sorted electrode order.
        /// </summary>
        private void AppendSpikeAnalyzerBinnedData(IList<MeaElectrode> sortedChannelsIDs, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Binned Parameters:");
            stringBuilder.AppendLine(string.Empty);

            string headlineChannel = "t" + "\t";
            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                string headlineForChannel = electrode.Name;

                foreach (EnSpikeAnalyzerBinParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    headlineChannel += headlineForChannel + "\t";
                }
            }
            stringBuilder.AppendLine(headlineChannel);

            string headlineParameter = "\t";
            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                foreach (EnSpikeAnalyzerBinParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    headlineParameter += GetExportStringFromDescriptor(param).NameForExport + "\t";
                }
            }
            stringBuilder.AppendLine(headlineParameter);

            string headlineUnits = "[s]" + "\t";
            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                foreach (EnSpikeAnalyzerBinParameter param in Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)))
                {
                    headlineUnits += "[" + GetExportStringFromDescriptor(param).UnitForExport + "]\t";
                }
            }
            stringBuilder.AppendLine(headlineUnits);

            int numberOfIntervalls;
            if (sortedChannelsIDs.Any())
            {
                // The row count comes from the first electrode's first series, whose trace view
                // model is used without a null check; callers pass only non-empty lists.
                numberOfIntervalls = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(sortedChannelsIDs.First().HardwareID).RenderableSeriesViewModels.First().DataSeries.XValues.Count;
            }
            else
            {
                numberOfIntervalls = 0;
            }

            for (int i = 0; i < numberOfIntervalls; i++)
            {
                string line = string.Empty;

                foreach (MeaElectrode electrode in sortedChannelsIDs)
                {
                    SpikeAnalyzerTraceDisplayViewModel traceViewModel = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineBinDisplayViewModel.SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);
                    // An electrode without a trace view model adds no cells, so the cells of later
                    // electrodes move left under the wrong headers.
                    if (traceViewModel != null)
                    {
                        List<EnSpikeAnalyzerBinParameter> enSpikeAnalyzerBinParameters = Enum.GetValues(typeof(EnSpikeAnalyzerBinParameter)).Cast<EnSpikeAnalyzerBinParameter>().ToList();

                        foreach (EnSpikeAnalyzerBinParameter param in enSpikeAnalyzerBinParameters)
                        {
                            // The time column is written once per row, taken from the first
                            // electrode's first parameter series.
                            if (electrode == sortedChannelsIDs.First() && param == enSpikeAnalyzerBinParameters.First())
                            {
                                line += ((double)traceViewModel.RenderableSeriesViewModels[(int)param].DataSeries.XValues[i]).ToString("F5") + "\t";
                            }

                            double factor = GetExportStringFromDescriptor(param).ConversionFactorForExport;
                            line += ((double)traceViewModel.RenderableSeriesViewModels[(int)param].DataSeries.YValues[i] / factor).ToString("F" + GetExportStringFromDescriptor(param).Precision) + "\t";
                        }
                    }
                }
                stringBuilder.AppendLine(line);
            }
        }

        /// <summary>
        /// One row per histogram column, labeled with its interval in milliseconds, with one count
        /// per electrode.
        /// </summary>
        private void AppendSpikeAnalyzerHistograms(IEnumerable<MeaElectrode> sortedChannelsIDs, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Histograms:");
            stringBuilder.AppendLine(string.Empty);
            string headlineChannel = "Interval" + "\t";
            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                string headlineForChannel = electrode.Name;
                headlineChannel += headlineForChannel + "\t";
            }
            stringBuilder.AppendLine(headlineChannel);

            string headlineUnits = "[ms]" + "\t";
            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                headlineUnits += "N" + "\t";
            }
            stringBuilder.AppendLine(headlineUnits);

            // get the reference to the trace view model which corresponds to number of entries in the histogram
            SpikeAnalyzerHistoTraceViewModel traceViewModel = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(sortedChannelsIDs.First().HardwareID);

            // number of entries in the histograms
            int numberOfHistogramColumns = traceViewModel.Histogram.Count;

            for (int histogramColumnIndex = 0; histogramColumnIndex < numberOfHistogramColumns; histogramColumnIndex++)
            {
                // Integer division truncates both bounds: with a 2500 µs width, column 1 gives
                // 2ms-4ms and column 2 gives 5ms-7ms.
                long lowerBinValueInMilliseconds = histogramColumnIndex * SpikeAnalyzerAlgorithm.histogramColumnWidthInMicroSecs / 1000;
                long upperBinValueInMilliseconds = lowerBinValueInMilliseconds + SpikeAnalyzerAlgorithm.histogramColumnWidthInMicroSecs / 1000;

                string line = $"{lowerBinValueInMilliseconds}ms-{upperBinValueInMilliseconds}ms\t";

                foreach (MeaElectrode electrode in sortedChannelsIDs)
                {
                    traceViewModel = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineHistoDisplayViewModel.SpikeAnalyzerOfflineHistoOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID);
                    line += traceViewModel.Histogram.YValues[histogramColumnIndex] + "\t";
                }

                stringBuilder.AppendLine(line);
            }
        }

        /// <summary>
        /// Lists one spike count per electrode, taken from the number of points in the first series
        /// of its instantaneous trace.
        /// </summary>
        private void AppendSpikeAnalyzerNumericalResults(IEnumerable<MeaElectrode> sortedChannelsIDs, StringBuilder stringBuilder)
        {
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Numerical Results:");
            stringBuilder.AppendLine(string.Empty);
            stringBuilder.AppendLine("Channel" + "\t" + "Number Of Spikes");
            stringBuilder.AppendLine(string.Empty);

            foreach (MeaElectrode electrode in sortedChannelsIDs)
            {
                //Write Data to line
                string line = electrode.Name + "\t";
                int numberOfSpikes = offlineSpikeAnalyzerViewModel.SpikeAnalyzerOfflineDisplayViewModel.SpikeAnalyzerOfflineOverviewDisplayViewModel.GetTraceViewModelForDisplay(electrode.HardwareID).RenderableSeriesViewModels.First().DataSeries.Count;
                line += numberOfSpikes;
                stringBuilder.AppendLine(line);
            }
        }
        /// <summary>
        /// Collects active electrodes of one array column by column, row by row within a column, so
        /// a 2×2 grid is visited as (row 0, col 0), (row 1, col 0), (row 0, col 1), (row 1, col 1);
        /// the channel state map must not be null.
        /// </summary>
        private static IList<MeaElectrode> GetActiveChannelsFromPacket(ChannelStateMap selectedChannelStateMap, MeaLayout currentMeaLayout, int arrayIndex)
        {
            var sortedChannelsIDs = new List<MeaElectrode>();

            int rows = currentMeaLayout.DisplayGridRows(arrayIndex);
            int columns = currentMeaLayout.DisplayGridColumns(arrayIndex);

            for (int columnIndex = 0; columnIndex < columns; columnIndex++)
            {
                for (int rowIndex = 0; rowIndex < rows; rowIndex++)
                {
                    MeaElectrode meaElectrode = currentMeaLayout.GetElectrodeFromRowColForArray(rowIndex, columnIndex, arrayIndex);

                    // Electrodes missing from the state map, or not active there, are left out.
                    if (meaElectrode != null
                        && selectedChannelStateMap.ChannelIDs.ContainsKey(meaElectrode.HardwareID)
                        && selectedChannelStateMap.ChannelIDs[meaElectrode.HardwareID] == ChannelStateMap.EnChannelState.Active)
                    {
                        sortedChannelsIDs.Add(currentMeaLayout.GetElectrodeFromRowColForArray(rowIndex, columnIndex, arrayIndex));
                    }
                }
            }
            return sortedChannelsIDs;
        }

        /// <summary>
        /// A layout with one array keeps the name unchanged; otherwise the array name is added
        /// before the extension, so "data\run.txt" for array "A1" becomes "data\run_A1.txt".
        /// </summary>
        private static string GetFileNameForArray(string fileName, MeaLayout meaLayout, int arrayIndex)
        {
            int arrayCount = meaLayout.GetNumberOfArrays();
            if (arrayCount != 1)
            {
                string arrayName = meaLayout.GetArrayNameFromArrayIndex(arrayIndex);

                var sFileName = Path.GetDirectoryName(fileName);

                // Falls back to the personal folder only when GetDirectoryName returns null, as
                // for a root path; a bare file name yields an empty directory and stays relative.
                var sDirectory = sFileName ?? Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                fileName = Path.GetFileNameWithoutExtension(fileName) + "_" + arrayName + Path.GetExtension(fileName);

                fileName = Path.Combine(sDirectory, fileName);
            }

            return fileName;
        }

        /// <summary>
        /// Reads the ParameterDescription attribute of the enum field named by the value's
        /// ToString, for any enum type; a value without the attribute returns null, which callers
        /// dereference at once, so every exported parameter needs one.
        /// </summary>
        private ParameterDescription GetExportStringFromDescriptor(object enumeratorValue)
        {
            var memInfo = enumeratorValue.GetType().GetField(enumeratorValue.ToString());

            ParameterDescription[] attributes =
                 (ParameterDescription[])memInfo.GetCustomAttributes(typeof(ParameterDescription), false);
            if (attributes.Length > 0)
            {
                return attributes.First();
            }
            return null;
        }
    }
}
