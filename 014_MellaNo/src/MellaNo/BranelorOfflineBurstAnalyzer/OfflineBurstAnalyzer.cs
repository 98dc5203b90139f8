/*
 * Runs recorded spike data through burst detection while the host explorer replays a file, and
 * shows the results in the offline burst analyzer UI. Replay starts with the explorer-started
 * handler, which clears the displays and rebuilds the detectors. Each spike packet then goes to
 * its channel detector and to the network detector of that channel's group. The x-axis handler
 * keeps all three plots on the explorer's visible window. The finished handler closes out the
 * network detectors and turns the view model back on, so network bursts are only evaluated once
 * all packets have arrived.
 */
using System.Linq;
using CommonInstruments.CommonBurstAnalyzer;
using BranelorDisplayControls.BurstAnalyzerDisplay;
using LorreNia.BranelorBurstAnalyzer;
using NorneMex.Core.Ports;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;

namespace MellaNo.BranelorOfflineBurstAnalyzer
{
    /// <summary>
    /// Extension metadata that registers this analyzer in the Neuro palette in Analyzer mode;
    /// Cardinality "Multiple" permits more than one instance.
    /// </summary>
    [BranelorExtensionMetadata(
        UniqueName = "OfflineBurstAnalyzer",
        Description = "Analyzes bursts",
        DisplayName = "Burst Analyzer",
        DeviceCategory = "None",
        PaletteCategory = "Neuro",
        Guid = "DDCAB73F-8B9F-469E-9500-484BB222DE54",
        OperationMode = "Analyzer",
        VersionMajor = 1,
        VersionMinor = 0,
        VersionPatchLevel = 0,
        VersionBuild = "0",
        ReleaseTag = "Public",
        StatusTag = "Standard",
        Cardinality = "Multiple",
        BundleName = "MellaNo",
        Author = "Example Lab Instruments GmbH",
        Copyright = "(c) 2016 Example Lab Instruments GmbH. All rights reserved.",
        Url = "http://www.instruments.example",
        IconImagePath = @"Resources/BranelorOfflineBurstAnalyzerIcon.png"
        )]
    public class OfflineBurstAnalyzer : BurstAnalyzerBase
    {
        /// <summary>
        /// Every channel uses the first detector settings entry; arrayIndex is ignored, and an
        /// empty settings collection makes First() throw.
        /// </summary>
        protected override BurstDetectorSettings GetDetectorSettings(int arrayIndex)
        {
            return BurstAnalyzerSettings.DetectorSettings.First().Value;
        }

        /// <summary>
        /// Like GetDetectorSettings, each group shares the first network detector settings entry.
        /// </summary>
        protected override NetworkBurstDetectorSettings GetNetworkBurstDetectorSettings(int arrayIndex)
        {
            return BurstAnalyzerSettings.NetworkBurstDetectorSettings.First().Value;
        }

        public OfflineBurstAnalyzer()
        {
            // Tells the base class that this instance works on replayed data rather than a live
            // stream.
            this.isOfflineInstrument = true;
        }

        protected override System.Windows.FrameworkElement LoadUI()
        {
            var offlineBurstAnalyzerUI = new OfflineBurstAnalyzerUI
            {
                DataContext = this.burstAnalyzerViewModel
            };
            offlineBurstAnalyzerUI.BurstAnalyzerDisplay.DataContext = this.burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel;
            offlineBurstAnalyzerUI.BurstAnalyzerParameterDisplay.DataContext = this.burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel;
            offlineBurstAnalyzerUI.NetworkBurstAnalyzerParameterDisplay.DataContext = this.burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel;
            // The subscription is made on every LoadUI call, so calling LoadUI twice would run the
            // export handler twice.
            this.burstAnalyzerViewModel.EvtExportResults += this.BurstAnalyzerViewModelOnEvtExportResults;

            return offlineBurstAnalyzerUI;
        }

        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            // TimeStampID selects both the channel detector and the entity whose GroupID picks the
            // network detector.
            var spikeTimestampsEventArgs = dataEventArgs as SpikeTimestampsEventArgs;
            int arrayIndex = spikeTimestampsEventArgs.Timestamp.TimeStampID;

            var spikeTimestamps = spikeTimestampsEventArgs.Timestamp.TimeStamps.ToArray();
            // Empty packets skip all detection but still move the packet window below.
            if (spikeTimestamps.Length > 0)
            {
                DisplaySpikeData(arrayIndex, spikeTimestamps);
                int group = ((Branelor.DataStream.InfoStreamTimeStamp)GetInPortStreamSettings().InfoStream).Entities.GetItem(arrayIndex).GroupID;
                if (networkBurstDetectors.ContainsKey(group))
                {
                    networkBurstDetectors[group].AddTimeStamps(arrayIndex, spikeTimestamps);
                }
                if (burstDetectors.ContainsKey(arrayIndex))
                {
                    // The channel detector gets the packet start first, then the spikes, and is
                    // flushed per packet so channel bursts show up while the replay runs.
                    burstDetectors[arrayIndex].SetCurrentTimestamp(spikeTimestampsEventArgs.Timestamp.From);
                    burstDetectors[arrayIndex].AddTimestamps(spikeTimestamps);
                    burstDetectors[arrayIndex].Flush();
                }
            }

            // The last packet's From/To is kept because HandleExplorerFinished uses it to close
            // the network detectors.
            currentPacketFrom = spikeTimestampsEventArgs.Timestamp.From;
            currentPacketTo = spikeTimestampsEventArgs.Timestamp.To;
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            // The view model stays disabled until HandleExplorerFinished re-enables it.
            burstAnalyzerViewModel.IsEnabled = false;
            this.burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel.ClearAllData();
            this.burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.ClearAllData();
            this.burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.ClearAllData();

            // The detectors are reset before the settings are applied, so a new replay never
            // reuses burst state from a previous run.
            ResetDetectors();
            UpdateDetectorSettings();
        }

        protected override void HandleEvtExplorerXAxisPosition(ExplorerXAxisPositionEventArgs evtExplorerXAxisPosition)
        {
            BurstAnalyzerDisplayViewModel burstAnalyzerDisplayViewModel = this.burstAnalyzerViewModel.BurstAnalyzerDisplayViewModel;
            // The offset and range are divided by 1,000,000 for the plots; for example, Offset
            // 2,500,000 with Range 1,000,000 gives an axis from 2.5 to 3.5.
            burstAnalyzerDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1000000.0, ((double)evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1000000.0);

            this.burstAnalyzerViewModel.BurstAnalyzerParameterDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1000000.0, ((double)evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1000000.0);
            this.burstAnalyzerViewModel.NetworkBurstAnalyzerParameterDisplayViewModel.SetXAxisRange(evtExplorerXAxisPosition.Offset / 1000000.0, ((double)evtExplorerXAxisPosition.Offset + evtExplorerXAxisPosition.Range) / 1000000.0);
        }

        protected override void HandleExplorerFinished()
        {
            foreach (NetworkBurstDetector detector in networkBurstDetectors.Values)
            {
                // The current time becomes the end of the last packet, and the window length is
                // that packet's To minus From; for example, From 9,000 and To 10,000 give time
                // 10,000 with length 1,000.
                detector.SetCurrentTimestamp(currentPacketTo, currentPacketTo - currentPacketFrom);
                detector.AnalyzeCollectedBursts();
                detector.Flush();
            }

            burstAnalyzerViewModel.IsEnabled = true;
        }
    }
}
