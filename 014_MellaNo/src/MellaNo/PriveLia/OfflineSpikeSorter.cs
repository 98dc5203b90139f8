/*
 * Offline spike-sorting instrument built on SpikeSorterBase and registered through its extension
 * metadata attribute. The constructor flags it as offline and allows it to add to the data queue.
 * The overrides handle UI creation and the explorer's start, packet and finish events. Each run
 * starts by clearing display data, and then only sweep packets are passed on to
 * SortAndDisplayData.
 */
using System.Windows;
using System.Windows.Controls;
using CommonInstruments.CommonSpikeSorter;
using BranelorDisplayControls.SpikeSorterDisplay.ViewModel;
using NorneMex.Core;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;

namespace MellaNo.PriveLia
{
    [BranelorExtensionMetadata(UniqueName = "OfflineSpikeSorter", Description = "Offline spike sorting instrument",
        DisplayName = "Spike Sorter", DeviceCategory = "None", PaletteCategory = "Neuro",
        Guid = "791F4758-F00F-4702-86DC-C1807CB61424", VersionMajor = 1, VersionMinor = 0, VersionPatchLevel = 1, VersionBuild = "0",
        ReleaseTag = "Public", StatusTag = "TestMode", Cardinality = "Multiple", BundleName = "MellaNo",
        Author = "Northwind Instruments", Copyright = "(c) 2014 - 2018 Northwind Instruments. All rights reserved.",
        Url = "http://www.northwind-instruments.example", IconImagePath = "Resources/OfflineSpikeSorterIcon.png", OperationMode = "Analyzer")]
    public class OfflineSpikeSorter : SpikeSorterBase
    {

        public OfflineSpikeSorter()
        {
            isOfflineInstrument = true;
            IsAddToDataQueueAllowed = true;
        }

        protected override FrameworkElement LoadUI()
        {
            MellaNo.PriveLia.OfflineSpikeSorterUI offlineSpikeSorterUI = new OfflineSpikeSorterUI();
            // The outer view binds to the sorter view model.
            offlineSpikeSorterUI.DataContext = spikeSorterViewModel;

            SpikeSorterDisplayViewModel spikeSorterDisplayViewModel = spikeSorterViewModel.spikeSorterDisplayViewModel;
            // The nested display gets its own view model, because in WPF it would otherwise
            // inherit the outer DataContext.
            offlineSpikeSorterUI.SpikeSorterDisplay.DataContext = spikeSorterDisplayViewModel;

            return offlineSpikeSorterUI;
        }

        protected override void HandleExplorerDataPacket(DataEventArgs dataEventArgs)
        {
            DataSweepsEventArgs dataSweepsEventArgs = dataEventArgs as DataSweepsEventArgs;
            // Packets of any other event-args type are dropped silently, with no sorting and no
            // display update.
            if (dataSweepsEventArgs == null) { return; }

            SortAndDisplayData(dataSweepsEventArgs);
        }

        protected override void HandleExplorerStarted(long startTime)
        {
            // Clears the display data so results from an earlier run are not mixed with the new
            // one; startTime is not used.
            ClearDisplayData();
        }

        /// <summary>
        /// Displayed data stays as it is when the run ends.
        /// </summary>
        protected override void HandleExplorerFinished()
        {
            // nothing to do
        }
    }
}
