/*
 * Builds and manages the diagram's symbol palette for the analyzer. The constructor lets the base
 * class set up the palette. Initialize then replaces the base groups and filters with an explorer
 * group, an edition-dependent video group, the base recorder group and a single filter labelled
 * All. Callers later fill the explorer and video groups from extension metadata and pick icon URIs
 * by unique name. They also mark an explorer as used when its node is added, reset all explorers
 * when one is removed, and enable or disable whole groups.
 */
namespace AnalyzerMain
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using CommonGui;
    using static GalteLio.Tools.GeneralTools;
    using NorneMex.Core.ExtensionDefinitions;
    using Syncfusion.Windows.Diagram;

    /// <summary>
    /// Implements Symbol Palette handling for special extentions (e.g. Explorers).
    /// </summary>
    public class SymbolPaletteHandler : CommonGui.SymbolPaletteHandlerBase
    {
        /// <summary>
        /// Both groups are created in Initialize for every edition, so the add and enable methods
        /// can use videoGroup even when it is not attached to the palette.
        /// </summary>
        private SymbolPaletteGroup dataSourcesGroup;
        private SymbolPaletteGroup videoGroup;

        public bool IsDatasourcesGroupEnabled
        {
            get { return dataSourcesGroup.IsEnabled; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolPaletteHandler"/> class.
        /// </summary>
        /// <param name="diagramControl">
        /// Diagram Control View
        /// </param>
        /// <param name="defaultInstrumentImagePath">
        /// Default Instrument Image Path
        /// </param>
        /// <param name="defaultInstrumentImagePathNotFound">
        /// Default image to display when no proper instrument image can be found (paths to "ProductImages")
        /// </param>
        /// <param name="pluginPath">
        /// Plugin Path
        /// </param>
        /// <param name="edition">The edition of the analyzer being used.</param>
        public SymbolPaletteHandler(DiagramControl diagramControl, string defaultInstrumentImagePath, string defaultInstrumentImagePathNotFound, string pluginPath, EnEdition edition)
            : base(diagramControl, defaultInstrumentImagePath, defaultInstrumentImagePathNotFound, pluginPath)
        {
            Initialize(edition);
        }

        /// <summary>
        /// Walks the sorted dictionary's lists in key order and adds one new palette item per
        /// metadata entry to the explorer group. It does not check for entries already present, and
        /// an empty dictionary adds nothing.
        /// </summary>
        public void AddExplorerToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> branelorExtensionMetadata)
        {
            foreach (List<IBranelorExtensionMetadata> metaDataList in branelorExtensionMetadata.Values)
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (IBranelorExtensionMetadata metaData in metaDataList)
                {
                    SymbolPaletteItem item = CreateStandardPaletteItem(metaData);
                    dataSourcesGroup.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Same traversal as AddExplorerToPalette, but it fills the video group. For the
        /// Mea1060BasicFc edition that group is not in the palette's SymbolGroups, so its items do
        /// not appear there.
        /// </summary>
        public void AddVideosToPalette(SortedDictionary<string, List<IBranelorExtensionMetadata>> branelorExtensionMetadata)
        {
            foreach (List<IBranelorExtensionMetadata> metaDataList in branelorExtensionMetadata.Values)
            {
                // ReSharper disable once LoopCanBeConvertedToQuery
                foreach (IBranelorExtensionMetadata metaData in metaDataList)
                {
                    SymbolPaletteItem item = CreateStandardPaletteItem(metaData);
                    videoGroup.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Overrides the base factory so item content is the analyzer's PaletteItemContent, which
        /// HandleExplorerNodeAddition and HandleExplorerNodeRemoval cast back to.
        /// </summary>
        protected override PaletteItemContentBase CreateNewPaletteItemContent(IBranelorExtensionMetadata metaData)
        {
            return new PaletteItemContent(metaData);
        }

        private void Initialize(EnEdition edition)
        {
            // Clear findings of base class
            diagramControl.SymbolPalette.SymbolFilters.Clear();
            diagramControl.SymbolPalette.SymbolGroups.Clear();

            // Add special palette groups and filters
            dataSourcesGroup = new SymbolPaletteGroup();
            // The explorer group is added for every edition; the video and recorder groups are
            // left out only for Mea1060BasicFc.
            AddSymbolPaletteGroup(dataSourcesGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Explorer));
            videoGroup = new SymbolPaletteGroup();
            if (edition != EnEdition.Mea1060BasicFc)
            {
                AddSymbolPaletteGroup(videoGroup, ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Video));
            }

            // The recorder group comes from the base class. Since the palette's groups were
            // cleared above, it is styled again here and re-added only for editions other than
            // Mea1060BasicFc.
            SymbolPalette.SetFilterIndexes(
                recorderGroup,
                new System.Windows.Media.Int32Collection { 0, 1 });
            recorderGroup.Background = diagramControl.SymbolPalette.SymbolPaletteGroupBackground;
            recorderGroup.Label = ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.Recorder);
            recorderGroup.PanelVisibility = Visibility.Visible;
            if (edition != EnEdition.Mea1060BasicFc)
            {
                diagramControl.SymbolPalette.SymbolGroups.Add(recorderGroup);
            }

            // After the clear above, All is the only filter the palette holds.
            SymbolPaletteFilter filter = new SymbolPaletteFilter();
            filter.Label = "All";
            diagramControl.SymbolPalette.SymbolFilters.Add(filter);
        }

        /// <summary>
        /// Chooses the icon by UniqueName. The three explorers resolve into the ExplorerPlugins
        /// assembly, the eight offline instruments into the MellaNo assembly, and anything else
        /// goes to the base default. For example, SpikeExplorer maps to folder
        /// BranelorSpikeExplorer and file BranelorSpikeExplorerIcon.png under Resources/Images.
        /// </summary>
        public override System.Uri GetInstrumentImageUri(IBranelorExtensionMetadata metaData)
        {
            switch (metaData.UniqueName)
            {
                case "RawDataExplorer":
                case "SweepExplorer":
                case "SpikeExplorer":
                {
                    return GetExplorerImageUri(metaData);
                }
                case "OfflineRecorder":
                case "OfflineFilterInstrument":
                case "OfflineSpikeDetector":
                case "OfflineSpikeSorter":
                case "OfflineSpikeAnalyzer":
                case "OfflineBurstAnalyzer":
                case "OfflineSweepAnalyzer":
                case "OfflineCrossChannelInstrument":
                {
                    return GetAnalyzerPluginImageUri(metaData);
                }
                default:
                {
                    return GetDefaultInstrumentImageUri(metaData);
                }
            }
        }

        /// <summary>
        /// Builds a WPF pack URI to an embedded resource. The unique name appears twice, in the
        /// folder and in the file name, so both must match the resource layout.
        /// </summary>
        private Uri GetExplorerImageUri(IBranelorExtensionMetadata metaData)
        {
            return new Uri($"pack://application:,,,/ExplorerPlugins;component/Branelor{metaData.UniqueName}/Resources/Images/Branelor{metaData.UniqueName}Icon.png");
        }

        private Uri GetAnalyzerPluginImageUri(IBranelorExtensionMetadata metaData)
        {
            return new Uri($"pack://application:,,,/MellaNo;component/Branelor{metaData.UniqueName}/Resources/Images/Branelor{metaData.UniqueName}Icon.png");
        }

        /// <summary>
        /// Looks the palette item up by the instrument name with device ID and flags its content as
        /// in use; the item's IsEnabled is not changed here.
        /// </summary>
        public void HandleExplorerNodeAddition(string instrumentNameWithDeviceID)
        {
            PaletteItemContent metadata = (PaletteItemContent) FindPaletteItem(instrumentNameWithDeviceID).Content;
            metadata.IsDataSourceUsedAsNode = true;
        }

        public void HandleExplorerNodeRemoval()
        {
            // Always enable Explorers independent of the node which was removed (we always have just one node (design time)
            foreach (SymbolPaletteItem child in dataSourcesGroup.Items)
            {
                // Every child's Content is cast to PaletteItemContent. Only the three explorer
                // names are reset: each is re-enabled and its in-use flag cleared, while other
                // items keep their state.
                var paletteItemContent = (PaletteItemContent)child.Content;
                if (paletteItemContent.UniqueName == "RawDataExplorer" || paletteItemContent.UniqueName == "SweepExplorer" || paletteItemContent.UniqueName == "SpikeExplorer")
                {
                    child.IsEnabled = true;
                    paletteItemContent.IsDataSourceUsedAsNode = false;
                }
            }
        }

        /// <summary>
        /// Toggles the whole explorer group at once; IsDatasourcesGroupEnabled reports this same
        /// flag back.
        /// </summary>
        public void EnableDataSourcesPalette(bool enable)
        {
            dataSourcesGroup.IsEnabled = enable;
        }

        public void EnableVideoPalette(bool enable)
        {
            videoGroup.IsEnabled = enable;
        }
    }
}
