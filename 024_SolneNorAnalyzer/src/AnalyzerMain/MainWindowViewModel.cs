/*
 * Backs the main analyzer window: it creates the ICommands the UI binds to and ties together the
 * InstrumentControl that holds instruments and connections, the diagram node handler and model
 * that draw them as nodes and line connectors, and the SymbolPaletteHandler whose groups are
 * switched off and on as instruments are added and removed. Instruments reach the diagram from the
 * palette, from a dropped node or from a loaded .msa setup, and every one of these paths ends in
 * HandlePackInstrumentWithNode, which fills the node, wires explorer or recorder events and builds
 * ports. Explorer dispatcher events then drive the replay clock, the recorder's free-disk check
 * and the cleanup when analysis ends. SetMainVariables and SetPaths must run before most commands,
 * because they set the fields those commands dereference.
 */
namespace AnalyzerMain
{
    using AnalyzerMain.OptionsDialog;
    using CommonGui;
    using CommonInstruments.CommonRecorder;
    using Branelor.DeviceTools;
    using CaldaNor;
    using Branelor.WebUpdate;
    using Branelor.WebUpdate.Dialog;
    using static Branelor.WebUpdate.SoftwareName;
    using WelraTra.Helper;
    using GalteLio.InstrumentManagement;
    using GalteLio.Persistance;
    using GalteLio.PluginManagement;
    using GalteLio.Tools;
    using static GalteLio.Tools.GeneralTools;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Accessories;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Core.Ports;
    using NorneMex.Core.Streams;
    using NorneMex.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Xml.Linq;
    using Syncfusion.Windows.Diagram;
    using Syncfusion.Windows.Tools.Controls;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using AnalyzerMain.AboutDialog;
    using AnalyzerMain.LoadSaveExperiment;
    using CyriVan.InputDialog;
    using ExplorerPlugins.Common.ExplorerEvents;
    using ExplorerPlugins.ValreMex;
    using ExplorerPlugins.EvraNo;
    using ExplorerPlugins.SyreNor;
    using MellaNo.SellaTro;
    using WpfTools;
    using WpfTools.MVVM;

    /// <summary>
    /// Fields such as instrumentControl, diagramModel, diagramNodeHandler, dockingManager,
    /// rackFilePath and currentRackFileName are used here but not declared, so they come from
    /// MainWindowViewModelBase.
    /// </summary>
    public class MainWindowViewModel : MainWindowViewModelBase
    {
        #region Fields
        /// <summary>
        /// Set only by SetMainVariables. Several CanExecute handlers read it without a null check,
        /// so WPF must not query those commands before SetMainVariables has run.
        /// </summary>
        private SymbolPaletteHandler symbolPaletteHandler;
        private ApplicationSettings applicationSettings;
        private string dataFilePath;
        /// <summary>
        /// Snapshot of the data source connections, taken by OnDisconnectInstrumentsFromExplorer
        /// and replayed by OnReconnectInstrumentsToExplorer. The two explorer events share it, so a
        /// disconnect has to come before its matching reconnect.
        /// </summary>
        private List<GalteLio.InstrumentManagement.Connection> tmpConnections;
        /// <summary>
        /// Set by OnEvtExplorerFileOpened. Cleared when an explorer node is removed or when a
        /// Rack-category instrument is added. CmdExploreCanExecute requires it.
        /// </summary>
        private bool isExplorerFileOpened;
        private GlobalEnvironment globalEnvironment;
        /// <summary>
        /// Passed to each explorer's Initialize call. It starts empty and is set by
        /// SetExplorerFileToOpen or OpenCampdenExperiment just before an explorer is added.
        /// </summary>
        private string explorerDataFileToOpen;
        private string userConfigPath;
        private bool isRecorderRecording;
        private bool isRecorderError;
        private string recorderErrorMessage;
        /// <summary>
        /// Megabytes free on the recorder data path, measured only by IntervalCheck while
        /// recording. The value 0 means "not measured", and both display properties treat it that
        /// way.
        /// </summary>
        private long freeMegaBytesAvailable;
        private string recorderDataFilePath;
        /// <summary>
        /// True when the user stopped the analysis. OnEvtDispatcherFinished then skips its wait for
        /// instruments to finish.
        /// </summary>
        private bool dispatcherStopped;
        /// <summary>
        /// Set to 1 when data processing starts and reset to 0 when the dispatcher finishes.
        /// </summary>
        private int branelorSpinnerState;
        /// <summary>
        /// Last "From" stamp reported by an explorer dispatcher event. DispatcherTimeString turns
        /// it into hh:mm:ss.
        /// </summary>
        private long dispatcherTime;
        #endregion

        #region Commands
        /// <summary>
        /// Every command is built in the constructor as an ActionCommand from an Execute/CanExecute
        /// pair. Most CanExecute handlers return false while data acquisition runs.
        /// </summary>
        public ICommand CmdStartStopAnalysis { get; set; }

        public ICommand CmdOptionsDialog { get; set; }

        public ICommand CmdClearExperiment { get; set; }

        public ICommand CmdLoadExperiment { get; set; }
        public ICommand CmdSaveExperiment { get; set; }
        public ICommand CmdSaveExperimentAs { get; set; }


        public ICommand CmdAboutDialog { get; set; }

        public ICommand CmdNodeEditLabel { get; set; }
        public ICommand CmdAddRawDataExplorer { get; set; }
        public ICommand CmdAddSpikeExplorer { get; set; }
        public ICommand CmdAddSweepExplorer { get; set; }
        public ICommand CmdAddVideoPlayer { get; set; }

        public ICommand CmdCheckForUpdates { get; set; }
        public ICommand CmdExplore { get; set; }

        public ICommand CmdSetDockingManagerState { get; set; }
        public ICommand CmdHelp { get; set; }
        #endregion

        #region Properties
        /// <summary>
        /// The setter raises change notification on every assignment, even when the value does not
        /// change. The same holds for the other notifying properties.
        /// </summary>
        public bool IsRecorderRecording
        {
            get { return this.isRecorderRecording; }

            set
            {
                this.isRecorderRecording = value;
                this.OnChanged("IsRecorderRecording");
            }
        }

        public bool IsRecorderError
        {
            get { return this.isRecorderError; }

            set
            {
                this.isRecorderError = value;
                this.OnChanged("IsRecorderError");
            }
        }

        public string RecorderErrorMessage
        {
            get { return this.recorderErrorMessage; }

            set
            {
                this.recorderErrorMessage = value;
                this.OnChanged("RecorderErrorMessage");
            }
        }

        /// <summary>
        /// Converts megabytes to gigabytes with two decimals. For example, 3072 MB gives "3.00 GB".
        /// Before the first measurement (value 0) it returns an empty string, so nothing is shown.
        /// </summary>
        public string FreeDiskSpace
        {
            get
            {
                if (this.freeMegaBytesAvailable == 0)
                {
                    return string.Empty;
                }

                return string.Format("{0:0.00} GB", this.freeMegaBytesAvailable / 1024.0);
            }
        }

        /// <summary>
        /// Turns OrangeRed at 2048 MB or less. The value 0 stays black because it means no
        /// measurement yet, not an empty disk. For example, 1500 MB gives OrangeRed and 4096 MB
        /// gives black.
        /// </summary>
        public Brush FreeDiskSpaceColor
        {
            get
            {
                switch (this.freeMegaBytesAvailable)
                {
                    case 0: return Brushes.Black;
                    default: return this.freeMegaBytesAvailable > 2048 ? Brushes.Black : Brushes.OrangeRed;
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the commands and the setup persistence are created here. The collaborator fields
        /// stay null until SetMainVariables is called.
        /// </summary>
        public MainWindowViewModel()
        {
            this.CmdStartStopAnalysis = new ActionCommand(this.CmdStartStopAnalysisExecute, this.CmdStartStopAnalysisCanExecute);
            this.CmdOptionsDialog = new ActionCommand(this.CmdOptionsDialogExecuted, this.CmdOptionsDialogCanExecute);
            this.CmdLoadExperiment = new ActionCommand(this.CmdLoadExperimentExecuted, this.CmdLoadExperimentCanExecute);
            this.CmdSaveExperiment = new ActionCommand(this.CmdSaveExperimentExecuted, this.CmdSaveExperimentCanExecute);
            this.CmdSaveExperimentAs = new ActionCommand(this.CmdSaveExperimentAsExecuted, this.CmdSaveExperimentAsCanExecute);
            this.CmdAboutDialog = new ActionCommand(this.CmdAboutDialogExecuted, this.CmdAboutDialogCanExecute);
            this.CmdHelp = new ActionCommand(this.CmdHelpExecuted, this.CmdHelpCanExecute);
            this.CmdNodeEditLabel = new ActionCommand(this.CmdNodeEditLabelExecuted, this.CmdNodeEditLabelCanExecute);
            this.CmdClearExperiment = new ActionCommand(this.CmdClearExperimentExecuted, this.CmdClearExperimentCanExecute);

            this.CmdAddRawDataExplorer = new ActionCommand(this.CmdAddRawDataExplorerExecuted, this.CmdAddRawDataExplorerCanExecute);
            this.CmdAddSpikeExplorer = new ActionCommand(this.CmdAddSpikeExplorerExecuted, this.CmdAddSpikeExplorerCanExecute);
            this.CmdAddSweepExplorer = new ActionCommand(this.CmdAddSweepExplorerExecuted, this.CmdAddSweepExplorerCanExecute);
            this.CmdAddVideoPlayer = new ActionCommand(this.CmdAddVideoPlayerExecuted, this.CmdAddVideoPlayerCanExecute);

            this.CmdCheckForUpdates = new ActionCommand(this.CmdCheckForUpdatesExecuted, this.CmdCheckForUpdatesCanExecute);
            this.CmdExplore = new ActionCommand(this.CmdExploreExecuted, this.CmdExploreCanExecute);
            this.CmdSetDockingManagerState = new ActionCommand(this.CmdSetDockingManagerStateExecuted, this.CmdSetDockingManagerStateCanExecute);
            // The persistence object is given the executing assembly's name and version string.
            // The same object is used later by LoadExperimentSetup.
            this.experimentSetupPersistance = new ExperimentSetupPersistance(Assembly.GetExecutingAssembly().GetName().Name, Assembly.GetExecutingAssembly().GetName().Version.ToString());
            this.explorerDataFileToOpen = string.Empty;
        }

        private bool CmdSetDockingManagerStateCanExecute(object obj)
        {
            return true;
        }

        private void CmdSetDockingManagerStateExecuted(object obj)
        {
            // Casts the application's main window to MainWindow to reach its toolbar panel. The
            // cast throws if the main window has another type.
            DockingManagerHelper.SetToolBarDockingManagerState((FrameworkElement)((MainWindow)Application.Current.MainWindow).ToolBarStackPanel);
        }


        private bool CmdCheckForUpdatesCanExecute(object obj)
        {
            // Shared guard used by several commands: allowed when no InstrumentControl exists yet,
            // or when acquisition is not started.
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        private void CmdCheckForUpdatesExecuted(object obj)
        {
            try
            {
                WebUpdateSettings webUpdateSettings;
                // The BetaScreen edition checks updates under its own software name. Any other
                // edition, or missing settings, falls back to the general analyzer name.
                if (this.applicationSettings != null && this.applicationSettings.AnalyzerEdition == EnEdition.BetaScreen)
                {
                    webUpdateSettings = new WebUpdateSettings(enSoftwareName.BSA);
                }
                else
                {
                    webUpdateSettings = new WebUpdateSettings(enSoftwareName.Analyzer);
                }
                webUpdateSettings.DialogStyle = WebUpdateSettings.enDialogStyle.Simple;
                // The running assembly's version is handed to the update checker. The
                // download-finished handler only shows a message.
                WebUpdate webUpdate = new WebUpdate(webUpdateSettings, Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);
                webUpdate.EvtDownloadFinished += this.WebUpdateDownloadFinished;
                webUpdate.ShowDialogAndCheck(null);
            }
            catch (Exception downloadException)
            {
                // Any exception raised while building or showing the update dialog is reported in
                // a message box instead of propagating to the command.
                MessageBox.Show("Error checking for update!\r\n\r\n" + downloadException.Message, "Error checking for update", MessageBoxButton.OK);
            }
        }

        private bool CmdHelpCanExecute(object obj)
        {
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        private void CmdHelpExecuted(object obj)
        {
            // Opens the edition's manual through the shell. UseShellExecute lets the system's
            // default handler open the document link rather than starting it as an executable.
            if (this.applicationSettings != null && this.applicationSettings.AnalyzerEdition == EnEdition.BetaScreen)
            {
                Process.Start(new ProcessStartInfo("http://www.vendor.example/documents/manuals/MEA2100-Beta-Screen-System_Manual.pdf") { UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo("http://www.vendor.example/documents/manuals/Analyzer_Manual.pdf") { UseShellExecute = true });
            }
        }

        private void WebUpdateDownloadFinished(object sender, FileDownloadFinishedEventArgs bse)
        {
            MessageBox.Show("Download finished");
        }

        private bool CmdExploreCanExecute(object obj)
        {
            // Explore is allowed only when an explorer exists, a file has been opened in it, its
            // reader is set and no acquisition is running.
            var instrumentConfigurations = this.instrumentControl?.GetExplorer();
            var explorer = instrumentConfigurations;
            return explorer != null &&
                   this.isExplorerFileOpened &&
                   !explorer.ReaderIsNull() &&
                   !this.IsDataAcquisitionRunning;
        }

        private void CmdExploreExecuted(object obj)
        {
            var instrumentControl = this.instrumentControl;
            IOfflineExplorer explorer = instrumentControl?.GetExplorer();
            explorer?.ExploreDataInterval();
        }

        private bool CmdAddVideoPlayerCanExecute(object obj)
        {
            return true;
        }

        private void CmdAddVideoPlayerExecuted(object obj)
        {
            // Palette items are looked up by their unique name string. If no palette item has this
            // name, AddInstrumentFromPallete returns null and nothing happens.
            this.AddInstrumentFromPallete("BranelorVideoPlayer");
        }

        private bool CmdAddRawDataExplorerCanExecute(object obj)
        {
            // The explorer commands follow the data sources group. HandleSpecialInstruments calls
            // EnableDataSourcesPalette(false) after an explorer is added, and RemoveInstrument
            // calls EnableDataSourcesPalette(true) when one is removed.
            return this.symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void CmdAddRawDataExplorerExecuted(object obj)
        {
            this.AddInstrumentFromPallete("RawDataExplorer");
        }

        private bool CmdAddSpikeExplorerCanExecute(object obj)
        {
            return this.symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void CmdAddSpikeExplorerExecuted(object obj)
        {
            this.AddInstrumentFromPallete("SpikeExplorer");
        }

        private bool CmdAddSweepExplorerCanExecute(object obj)
        {
            return this.symbolPaletteHandler.IsDatasourcesGroupEnabled;
        }

        private void CmdAddSweepExplorerExecuted(object obj)
        {
            this.AddInstrumentFromPallete("SweepExplorer");
        }

        /// <summary>
        /// Adds a RawDataExplorer and a "ZalveZa" instrument, then joins the explorer's sync out
        /// port to the other instrument's sync in port. The join happens only when both additions
        /// returned an instrument.
        /// </summary>
        private void OpenCampdenExplorer()
        {
            var explorerTuple = this.AddInstrumentFromPallete("RawDataExplorer");
            var videoPlayerTuple = this.AddInstrumentFromPallete("ZalveZa");

            if (videoPlayerTuple != null && explorerTuple != null)
            {
                this.ConncetInstruments(explorerTuple.Item2, videoPlayerTuple.Item2);
            }
        }

        /// <summary>
        /// Makes the logical sync connection in InstrumentControl first, then draws it. If either
        /// instrument lacks the needed sync port, the method returns after the logical call and no
        /// line is added to the diagram.
        /// </summary>
        private void ConncetInstruments(ISolnenorSuiteInstrument sourceInstrument, ISolnenorSuiteInstrument targetInstrument)
        {
            var resultTuple = this.instrumentControl.ConnectSyncInstruments(sourceInstrument, SyncPort.EnSyncPortType.OutIn, targetInstrument, out var streamRatesAreCompatible);

            //// -------Create graphical connection from result------

            var sourcePort = sourceInstrument.SyncPorts.GetSyncOutPort();
            var targetPort = targetInstrument.SyncPorts.GetSyncInPort();

            if (targetPort == null || sourcePort == null)
            {
                return;
            }

            // The drawn connection carries the stream-rate compatibility flag reported by
            // ConnectSyncInstruments.
            var branelorSyncConnection = new SyncConnection(sourceInstrument.ID, sourcePort.SyncPortID, targetInstrument.ID, targetPort.SyncPortID, streamRatesAreCompatible);
            var diagramConnection = this.CreateDiagramSyncConnection(branelorSyncConnection);
            this.diagramModel.Connections.Add(diagramConnection);
        }
        /// <summary>
        /// Removes the diagram nodes of every instrument named "BranelorVideoPlayer" or "ZalveZa".
        /// It runs before new video files are announced, so players from an earlier file do not
        /// pile up.
        /// </summary>
        private void RemoveExplorerAndVideoPlayerSyncConnection()
        {
            var contentBases = this.diagramNodeHandler.GetInstrumentContents();
            foreach (var instrObj in contentBases)
            {
                if (instrObj.UniqueName == "BranelorVideoPlayer" || instrObj.UniqueName == "ZalveZa")
                {
                    var node = this.diagramNodeHandler.GetNodeForInstrument(instrObj.InstrumentIdentifier);
                    this.diagramNodeHandler.RemoveNode(node);
                }
            }
        }

        /// <summary>
        /// Finds the palette item, creates the instrument through InstrumentFactory, registers it
        /// with InstrumentControl, builds its node and opens its window. It returns the
        /// metadata/instrument pair on success. It returns null if the item is missing,
        /// registration fails or node creation reports a failure.
        /// </summary>
        private Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> AddInstrumentFromPallete(string uniqueInstrumentName)
        {
            var instrument = this.symbolPaletteHandler.FindPaletteItem(uniqueInstrumentName);

            if (instrument != null)
            {
                var paletteItem = (PaletteItemContent)instrument.Content;

                //// ---------Create instance of newNode from plgin------
                var tuple = InstrumentFactory.GetInstrumentInstanceOf(paletteItem.UniqueName, paletteItem.Guid);
                if (this.instrumentControl.AddInstrument(tuple, false).IsOK())
                {
                    //// --------Create Node with content containing information from new instance--------
                    var createdNode = this.CreateNodeFromInstrumentPack(tuple, out var resultTuple);
                    if (resultTuple.IsOK())
                    {
                        // The false flag is passed to OpenInstrumentGui together with the node's
                        // content.
                        this.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)createdNode.Content, false));

                        return tuple;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts the existing "BranelorVideoPlayer" instruments before adding a new player, then
        /// places the new node two node-widths to the right of the first explorer and lower by the
        /// count. For example, an explorer at (100, 20) of size 50×40 with one earlier player puts
        /// the new node at (200, 100). With no earlier player it stays level with the explorer.
        /// </summary>
        private Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> SetUpCampdenExperiment()
        {
            var videoPlayerCount = this.instrumentControl.GetInstruments().Count(e => e.Item1.UniqueName == "BranelorVideoPlayer");
            // Which player is added depends on the third-party vendor in the global environment:
            // "ZalveZa" when IsCampden() is true, otherwise "BranelorVideoPlayer".
            var videoPlayerTuple = this.AddInstrumentFromPallete(this.globalEnvironment.ThirdPartyVendor.IsCampden() ? "ZalveZa" : "BranelorVideoPlayer");
            // Only a RawDataExplorer or a SpikeExplorer counts as the sync source. With a
            // SweepExplorer the player is still added but is not connected or moved.
            var explorerTuple = this.instrumentControl.GetInstruments().FirstOrDefault(e => string.Equals(e.Item1.UniqueName, "RawDataExplorer") || string.Equals(e.Item1.UniqueName, "SpikeExplorer"));
            
            if (videoPlayerTuple != null && explorerTuple != null)
            {
                this.ConncetInstruments(explorerTuple.Item2, videoPlayerTuple.Item2);

                var explorerNode = this.diagramNodeHandler.GetNodeForInstrument(explorerTuple.Item2.ID);

                var videoPlayerNode = this.diagramNodeHandler.GetNodeForInstrument(videoPlayerTuple.Item2.ID);

                videoPlayerNode.OffsetX = explorerNode.OffsetX + (explorerNode.Width * 2.0);
                videoPlayerNode.OffsetY = explorerNode.OffsetY + (explorerNode.Height * 2.0 * videoPlayerCount);
            }
            
            return videoPlayerTuple;
        }

        /// <summary>
        /// Tells a "BranelorVideoPlayer" to open a media file by sending an OpenMedia sync message
        /// to its own out-port handler. It does nothing for other players, for a null pair or for a
        /// file that does not exist.
        /// </summary>
        private static void SetFilenamesInSyncMessage(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> videoPlayerTuple, string filename)
        {
            if (videoPlayerTuple != null && videoPlayerTuple.Item1.UniqueName == "BranelorVideoPlayer" && File.Exists(filename))
            {

                var syncMessageEventArgs = new SyncMessageEventArgs(videoPlayerTuple.Item2.SyncPorts.GetSyncOutPort(), EnSyncMessageAction.OpenMedia)
                {
                    Filename = filename
                };
                ((InstrumentBase)videoPlayerTuple.Item2).HandleSyncOutportMessage(syncMessageEventArgs);
            }
        }
        
        /// <summary>
        /// Enabled only when an explorer exists and no acquisition runs. IntervalCheck calls the
        /// Execute method directly, which is how the stop branch is reached while running.
        /// </summary>
        private bool CmdStartStopAnalysisCanExecute(object obj)
        {
            return this.instrumentControl?.GetExplorer() != null && !this.IsDataAcquisitionRunning;
        }

        /// <summary>
        /// Toggles analysis. Stopping asks the explorer's dispatcher to stop and marks
        /// dispatcherStopped. Starting asks InstrumentControl to start. A failed start is shown as
        /// a standard error message.
        /// </summary>
        private void CmdStartStopAnalysisExecute(object obj)
        {
            ResultTuple result;
            this.IsRecorderError = false;
            // Both flags are reset on each call. Callers that want to report an error must set
            // IsRecorderError after this method returns, as IntervalCheck does.
            this.dispatcherStopped = false;

            if (this.IsDataAcquisitionRunning)
            {
                this.doStopDataAnalysis();
                this.dispatcherStopped = true;
                result = ResultTuple.CreateOkTuple();
            }
            else
            {
                result = this.instrumentControl.StartDataAnalysis();
                if (result.IsOK())
                {
                    this.IsDataAcquisitionRunning = true;
                    // The palette and connection editing are locked while running.
                    // OnEvtDispatcherFinished unlocks them again.
                    this.EnableSymbolPalleteAndConnections(false);
                }
            }

            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }
        }

        private void EnableSymbolPalleteAndConnections(bool isEnabled)
        {
            this.symbolPaletteHandler.EnableEntirePalette(isEnabled);
            this.diagramNodeHandler.EnableConnections(isEnabled);
        }

        /// <summary>
        /// Stops the dispatcher of the first RawDataExplorer, SpikeExplorer or SweepExplorer found
        /// in the explorer category, then returns. Other explorers are left running.
        /// </summary>
        private void doStopDataAnalysis()
        {
            foreach (var instrumentConfigurations in this.instrumentControl.GetInstruments())
            {
                if (instrumentConfigurations.Item1.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Explorer))
                {
                    if (instrumentConfigurations.Item2 is RawDataExplorer dataExplorer)
                    {
                        dataExplorer.StopDispatcher();
                        return;
                    }
                    else if (instrumentConfigurations.Item2 is SpikeExplorer spikeExplorer)
                    {
                        spikeExplorer.StopDispatcher();
                        return;
                    }
                    else if (instrumentConfigurations.Item2 is SweepExplorer sweepExplorer)
                    {
                        sweepExplorer.StopDispatcher();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Receives the collaborators the rest of the class depends on. It must run before the
        /// commands are used. diagControl must not be null, because its Model is read here.
        /// </summary>
        public void SetMainVariables(InstrumentControl instrControl, DiagramView diagView, DiagramNodeHandler nodeHandler, DockingManager dockManager, SymbolPaletteHandler paletteHandler, int programInstance, ExperimentDiagramSettings diagramSettings, DiagramControl diagControl, ApplicationSettings appSettings, GlobalEnvironment globalEnv)
        {
            this.instrumentControl = instrControl;
            this.diagramView = diagView;
            this.diagramNodeHandler = nodeHandler;
            this.dockingManager = dockManager;
            this.symbolPaletteHandler = paletteHandler;
            this.applicationSettings = appSettings;
            this.globalEnvironment = globalEnv;
            this.diagramModel = diagControl.Model;

            // Video size settings are copied from the application settings into base class
            // properties.
            this.CampdenVideoWidth = this.applicationSettings.CampdenVideoWidth;
            this.CampdenVideoHeight = this.applicationSettings.CampdenVideoHeight;
        }

        protected override string GetDockingManagerHeaderString(InstrumentNodeContentBase cnt, string displayName, string uniqueInstrumentName, InstrumentBase instrument)
        {
            // Shows the user-defined name when there is one. Otherwise it shows the display name
            // with the instance number, for example "Spike Explorer (2)".
            return string.IsNullOrEmpty(instrument.UserDefinedInstrumentName) ? $"{displayName} ({instrument.ID.Instance})" : instrument.UserDefinedInstrumentName;
        }

        /// <summary>
        /// Used for a node that already exists in the diagram. It creates the instrument, registers
        /// it and fills the node. It fails with a message if the factory returns null, and returns
        /// InstrumentControl's failure unchanged. Adding a Rack-category instrument clears
        /// isExplorerFileOpened.
        /// </summary>
        public ResultTuple AddInstrumentNode(Node node, string uniqueName, Guid guid, string instrumentNameWithDeviceID)
        {
            //// --------Create instance of instrument from plugin------
            var instrumentPack = InstrumentFactory.GetInstrumentInstanceOf(uniqueName, guid);

            if (instrumentPack == null)
            {
                return ResultTuple.CreateFailTuple($"Error creating instrument object for {instrumentNameWithDeviceID}");
            }

            if (instrumentPack.Item1.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Rack))
            {
                this.isExplorerFileOpened = false;
            }

            var result = this.instrumentControl.AddInstrument(instrumentPack, false);
            if (!result.IsOK())
            {
                return result;
            }

            result = this.HandlePackInstrumentWithNode(node, instrumentNameWithDeviceID, instrumentPack);

            // Only "ZalveZa" gets its window opened automatically on this path.
            if (uniqueName == "ZalveZa")
            {
                this.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)node.Content, false));
            }

            return result;
        }

        /// <summary>
        /// The global environment is set before the node content, the geometry and the ports.
        /// HandleSpecialInstruments, which initializes explorers and the recorder, runs before
        /// CreateDataPorts and CreateSyncPorts read the instrument's ports.
        /// </summary>
        private ResultTuple HandlePackInstrumentWithNode(Node node, string instrumentNameWithDeviceID, Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> package)
        {
            //// -------- set instrument node content--------
            package.Item2?.SetGlobalEnvironment(this.globalEnvironment);
            (this.diagramNodeHandler as DiagramNodeHandler)?.SetInstrumentNodeContent(node, package, this.GetIconImageSource(package.Item1));
            this.diagramNodeHandler.SetNodeGeometry(node);

            var result = this.HandleSpecialInstruments(package, instrumentNameWithDeviceID);
            this.CreateDataPorts(node, package.Item2);
            this.CreateSyncPorts(node, package.Item2);
            return result;
        }

        /// <summary>
        /// Applies per-instrument wiring and palette locks. The first matching branch wins, and the
        /// method always returns an OK tuple.
        /// </summary>
        private ResultTuple HandleSpecialInstruments(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> package, string instrumentNameWithDeviceID)
        {
            //// ----------Special instruments need some additional assignments-----------
            if (package.Item1.UniqueName == "OfflineSpikeAnalyzer")
            {
                if (package.Item2 is IDataExportInstrument exportInstrument)
                {
                    // Export instruments write into recorderDataFilePath, the value last set by
                    // SetPaths.
                    exportInstrument.SetExportDataPath(this.recorderDataFilePath);
                }
            }
            else if (package.Item1.DeviceCategory == NorneMex.Core.ExtensionDefinitions.ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.Explorer))
            {
                if (package.Item1.UniqueName == "SweepExplorer")
                {
                    var explorer = (SweepExplorer)package.Item2;
                    this.HandleEvtAnalyzeExplorerMessage(explorer);
                }
                else if (package.Item1.UniqueName == "SpikeExplorer")
                {
                    var explorer = (SpikeExplorer)package.Item2;
                    this.HandleEvtAnalyzeExplorerMessage(explorer);
                }
                else if (package.Item1.UniqueName == "RawDataExplorer")
                {
                    var explorer = (RawDataExplorer)package.Item2;
                    this.HandleEvtAnalyzeExplorerMessage(explorer);
                }
                
                // While an explorer exists the data sources palette is disabled. RemoveInstrument
                // enables it again.
                this.symbolPaletteHandler.HandleExplorerNodeAddition(instrumentNameWithDeviceID);
                this.symbolPaletteHandler.EnableDataSourcesPalette(false);
            }
            else if (package.Item1.UniqueName == "OfflineRecorder")
            {
                var recorder = (OfflineRecorder)package.Item2;
                this.HandleEvtAnalyzeRecorderMessage(recorder);
                // Disabling the recorder palette means a second recorder cannot be dropped until
                // RemoveInstrument enables the palette again.
                this.symbolPaletteHandler.EnableRecorderPalette(false);
            }
            else if (package.Item1.PaletteCategory == ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.PrototypingSoftware))
            {
                // Prototyping-software instruments lock the video palette except in debug mode.
                if (!this.globalEnvironment.DebugMode)
                {
                    this.symbolPaletteHandler.EnableVideoPalette(false);
                }
            }
            else if (package.Item1.UniqueName == "BetaScreenInstrumentAnalyzer")
            {
                this.symbolPaletteHandler.EnableSingleInstrument(package.Item1.UniqueName, false);
            }

            ////return at the end of the method!
            return ResultTuple.CreateOkTuple();
        }

        /// <summary>
        /// Subscribes to the recording-state and error events, then initializes the recorder with
        /// the recorder data path, the assembly version, the configuration file path and
        /// InstrumentControl's manual-timer flag.
        /// </summary>
        private ResultTuple HandleEvtAnalyzeRecorderMessage(OfflineRecorder recorder)
        {
            recorder.EvtRecorderIsRecording += this.OnRecorderIsRecordingMessage;
            recorder.EvtRecorderError += this.OnRecorderError;
            return recorder.Initialize(this.applicationSettings.PathToRecorderDataFiles, Assembly.GetExecutingAssembly().GetName().Version.ToString(), ApplicationSettings.ConfigurationFilePath, 1, this.instrumentControl.IsExperimentTimerManual);
        }

        private void OnRecorderIsRecordingMessage(RecorderIsRecordingEventArgs e)
        {
            this.IsRecorderRecording = e.IsRecording;
        }

        /// <summary>
        /// Wires a raw data explorer's events into this view model and initializes it with the data
        /// paths, the pending file name and the user config path. The last Initialize argument is
        /// recorderDataFilePath from SetPaths.
        /// </summary>
        private void HandleEvtAnalyzeExplorerMessage(RawDataExplorer explorer)
        {
            explorer.EvtExplorerFileOpened += this.OnEvtExplorerFileOpened;
            explorer.EvtSendVideoFilenames += this.OnEvtExplorerVideoFilenamesChanged;
            explorer.EvtStartDataProcessing += this.EvtPrepareInstrumentDataProcessing;
            explorer.EvtDispatcherRawDataInt32 += this.OnEvtExplorerDispatcher;
            explorer.EvtDispatcherFinished += this.OnEvtDispatcherFinished;
            // Experimenter data comes from dataFilePath as set by SetPaths. The other folders come
            // directly from applicationSettings.
            var offlineEpxlorerDataPaths = new OfflineEplorerDataPaths(this.dataFilePath, this.applicationSettings.PathToCampdenAbetFiles, this.applicationSettings.PathToCampdenVideoFiles, this.applicationSettings.PathToPanlabSmartEventFiles, this.applicationSettings.PathToPanlabVideoFiles, this.applicationSettings.PathToRecorderDataFiles);
            var offlineExplorerOptions = new OfflineExplorerOptions(this.applicationSettings.IsPanlabEnabled);
            explorer.Initialize(ApplicationSettings.ConfigurationFilePath, offlineEpxlorerDataPaths, offlineExplorerOptions, this.explorerDataFileToOpen, this.userConfigPath, this.applicationSettings.EventDisplayShowEmptyEventChannels, this.recorderDataFilePath);
            explorer.EvtReconnectInstrumentsToExplorer += this.OnReconnectInstrumentsToExplorer;
            explorer.EvtDisconnectInstrumentsFromExplorer += this.OnDisconnectInstrumentsFromExplorer;
        }

        /// <summary>
        /// Each dispatched block first runs the disk check and then moves the displayed replay time
        /// forward.
        /// </summary>
        private void OnEvtExplorerDispatcher(DispatcherRawDataEventArgs e)
        {
            this.IntervalCheck();

            this.UpdateDispatcherTime(e.From);
        }

        private void UpdateDispatcherTime(long time)
        {
            this.DispatcherTime = time;
        }

        /// <summary>
        /// Runs only while the recorder records. Free bytes become megabytes: 5,368,709,120 bytes
        /// gives 5120 MB. Below 1024 MB the analysis is stopped and an error is shown. The error
        /// flags are set after the stop call because that call clears IsRecorderError first.
        /// </summary>
        private void IntervalCheck()
        {
            if (this.isRecorderRecording)
            {
                this.freeMegaBytesAvailable = DiskFreeSpace.GetAvailableFreeBytes(this.recorderDataFilePath) / (1024 * 1024);

                if (this.freeMegaBytesAvailable < 1024)
                {
                    this.CmdStartStopAnalysisExecute(null);
                    this.RecorderErrorMessage = "Recorder stopped due to low disk space";
                    this.IsRecorderError = true;
                }

                // The display properties are computed from the field, so they are refreshed by
                // hand.
                this.OnChanged("FreeDiskSpace");
                this.OnChanged("FreeDiskSpaceColor");
            }
        }

        /// <summary>
        /// Same wiring as for the raw data explorer, but with timestamp and cutout dispatcher
        /// events. The last Initialize argument comes straight from
        /// applicationSettings.PathToRecorderDataFiles.
        /// </summary>
        private void HandleEvtAnalyzeExplorerMessage(SpikeExplorer explorer)
        {
            explorer.EvtExplorerFileOpened += this.OnEvtExplorerFileOpened;
            explorer.EvtSendVideoFilenames += this.OnEvtExplorerVideoFilenamesChanged;
            explorer.EvtStartDataProcessing += this.EvtPrepareInstrumentDataProcessing;
            explorer.EvtDispatcherTimeStamp += this.OnEvtExplorerSpikeDispatcher;
            explorer.EvtDispatcherCutout += this.OnEvtExplorerSpikeCutoutDispatcher;
            explorer.EvtDispatcherFinished += this.OnEvtDispatcherFinished;
            var offlineEpxlorerDataPaths = new OfflineEplorerDataPaths(this.dataFilePath, this.applicationSettings.PathToCampdenAbetFiles, this.applicationSettings.PathToCampdenVideoFiles, this.applicationSettings.PathToPanlabSmartEventFiles, this.applicationSettings.PathToPanlabVideoFiles, this.applicationSettings.PathToRecorderDataFiles);
            var offlineExplorerOptions = new OfflineExplorerOptions(this.applicationSettings.IsPanlabEnabled);
            explorer.Initialize(ApplicationSettings.ConfigurationFilePath, offlineEpxlorerDataPaths, offlineExplorerOptions, this.explorerDataFileToOpen, this.userConfigPath, this.applicationSettings.EventDisplayShowEmptyEventChannels, this.applicationSettings.PathToRecorderDataFiles);
            explorer.EvtReconnectInstrumentsToExplorer += this.OnReconnectInstrumentsToExplorer;
            explorer.EvtDisconnectInstrumentsFromExplorer += this.OnDisconnectInstrumentsFromExplorer;
        }

        private void OnEvtExplorerSpikeDispatcher(DispatcherSpikeDataEventArgs e)
        {
            this.IntervalCheck();

            this.UpdateDispatcherTime(e.From);
        }

        private void OnEvtExplorerSpikeCutoutDispatcher(DispatcherSpikeDataEventArgs e)
        {
            this.IntervalCheck();

            this.UpdateDispatcherTime(e.From);
        }

        /// <summary>
        /// The sweep explorer uses its own Initialize signature, with no Panlab paths or options.
        /// Its segment event carries no time, so only the disk check runs.
        /// </summary>
        private void HandleEvtAnalyzeExplorerMessage(SweepExplorer explorer)
        {
            explorer.EvtExplorerFileOpened += this.OnEvtExplorerFileOpened;
            explorer.EvtSendVideoFilenames += this.OnEvtExplorerVideoFilenamesChanged;
            explorer.EvtStartDataProcessing += this.EvtPrepareInstrumentDataProcessing;
            explorer.EvtDispatcherSegment += this.OnEvtSweepDispatcher;
            explorer.EvtDispatcherFinished += this.OnEvtDispatcherFinished;
            explorer.Initialize(this.dataFilePath, ApplicationSettings.ConfigurationFilePath, this.applicationSettings.PathToCampdenAbetFiles, this.applicationSettings.PathToCampdenVideoFiles, this.explorerDataFileToOpen, this.userConfigPath);
            explorer.EvtReconnectInstrumentsToExplorer += this.OnReconnectInstrumentsToExplorer;
            explorer.EvtDisconnectInstrumentsFromExplorer += this.OnDisconnectInstrumentsFromExplorer;
        }

        private void OnEvtSweepDispatcher()
        {
            this.IntervalCheck();
        }

        /// <summary>
        /// Saves the current data source connections into tmpConnections and removes the diagram
        /// line of each one. The logical connections are left for InstrumentControl to handle.
        /// </summary>
        private void OnDisconnectInstrumentsFromExplorer(EventArgs e)
        {
            this.tmpConnections = this.instrumentControl.GetDataSourceConnections();

            foreach (var connection in this.tmpConnections)
            {
                var connector = this.FindDiagramConnection(connection);

                this.diagramModel.Connections.Remove(connector);
            }
        }

        /// <summary>
        /// Replays the snapshot: connections whose stream type the current data source has no out
        /// port for are skipped. Trigger streams go through ConnectTriggerInstruments and all
        /// others through ConnectDataProcessingInstruments. A diagram line is added only when the
        /// connect call reports isCompatible as false.
        /// </summary>
        private void OnReconnectInstrumentsToExplorer(EventArgs e)
        {
            foreach (var connection in this.tmpConnections)
            {
                var inInstrument = connection.OutPortID.ParentInstrument;

                var outInstrument = connection.InPortID.ParentInstrument;

                var streamType = connection.OutPortID.StreamType;

                var streamSpecificType = connection.OutPortID.StreamSpecificType;

                var outport = this.instrumentControl.GetDataSource().Ports.GetDataOutPort(streamType);

                if (outport == null)
                {
                    continue;
                }

                bool isCompatible;
                if (streamType == EnStreamType.Trigger)
                {
                    this.instrumentControl.ConnectTriggerInstruments(inInstrument, streamType, outInstrument, out isCompatible);
                }
                else
                {
                    this.instrumentControl.ConnectDataProcessingInstruments(inInstrument, streamType, streamSpecificType, outInstrument, null, out isCompatible);
                }

                if (isCompatible)
                {
                    continue;
                }

                ////Create graphical connection from result.
                var diagramConnection = this.CreateDiagramConnection(connection);
                this.diagramModel.Connections.Add(diagramConnection);
            }
        }

        /// <summary>
        /// Returns the first connector whose head node holds the connection's out-port instrument
        /// and whose tail node holds its in-port instrument, compared by reference. Returns null if
        /// none matches. Every connector must join two nodes with InstrumentNodeContent, or the
        /// casts throw.
        /// </summary>
        private LineConnector FindDiagramConnection(Connection connectionForComparison)
        {
            foreach (LineConnector diagramConnection in this.diagramModel.Connections)
            {
                var diagramInstrumentOut = ((InstrumentNodeContent)((Node)diagramConnection.HeadNode).Content).Instrument;
                var diagramInstrumentIn = ((InstrumentNodeContent)((Node)diagramConnection.TailNode).Content).Instrument;

                if (diagramInstrumentOut != connectionForComparison.OutPortID.ParentInstrument || diagramInstrumentIn != connectionForComparison.InPortID.ParentInstrument)
                {
                    continue;
                }

                return diagramConnection;
            }

            return null;
        }
        
        /// <summary>
        /// Ends an analysis run. Unless the user stopped it, the handler polls every 100 ms until
        /// all instruments report they are finished, blocking the thread that raised the event.
        /// Then it stops acquisition, clears the running flag, disables the recorder and restores
        /// the UI.
        /// </summary>
        void OnEvtDispatcherFinished()
        {
            // The wait cursor is queued to the UI thread because this handler can run elsewhere.
            UIAction.BeginInvoke(new Action(() => Mouse.OverrideCursor = Cursors.Wait));

            if (!this.dispatcherStopped)
            {
                while (!this.instrumentControl.InstrumentsFinishedInAnalyzerMode())
                {
                    Thread.Sleep(100);
                }
            }

            this.instrumentControl.StopDataAcquisition();

            this.IsDataAcquisitionRunning = false;

            this.instrumentControl.EnableRecorder(false);

            UIAction.BeginInvoke(new Action(() =>
            {
                this.BranelorSpinnerState = 0;
                this.IntervalCheck();
                // Command availability depends on IsDataAcquisitionStarted, which WPF does not
                // observe, so CanExecute is requeried explicitly.
                CommandManager.InvalidateRequerySuggested();
                this.EnableSymbolPalleteAndConnections(true);
                Mouse.OverrideCursor = null;
            }));
        }

        /// <summary>
        /// Falls back to "DefaultDataAcquisitionIconNotFound.png" when no image can be loaded from
        /// the palette's URI.
        /// </summary>
        private ImageSource GetIconImageSource(IBranelorExtensionMetadata package)
            => BitmapResourceTools.GetImageSourceFromUri(this.symbolPaletteHandler.GetInstrumentImageUri(package), "DefaultDataAcquisitionIconNotFound.png");

        /// <summary>
        /// Stores the folders used for .msa setups, for explorer data, for recorder output and for
        /// user configs. Explorers and recorders read these when they are initialized, so changes
        /// reach only instruments added later or updated through the options dialog.
        /// </summary>
        public void SetPaths(string pathToRackFiles, string pathToExperimenterDataFiles, string pathToRecorderDataFiles, string pathToUserConfigFiles)
        {
            this.rackFilePath = pathToRackFiles;
            this.dataFilePath = pathToExperimenterDataFiles;
            this.recorderDataFilePath = pathToRecorderDataFiles;
            this.userConfigPath = pathToUserConfigFiles;
        }

        /// <summary>
        /// The file name has to be stored before the explorer is added, because
        /// HandleEvtAnalyzeExplorerMessage passes it to Initialize. When autoLoadRawDataExplorer is
        /// false nothing is stored or added.
        /// </summary>
        public void SetExplorerFileToOpen(string dataFile, bool autoLoadRawDataExplorer)
        {
            if (autoLoadRawDataExplorer)
            {
                this.explorerDataFileToOpen = dataFile;
                this.AddInstrumentFromPallete("RawDataExplorer");
            }
        }

        /// <summary>
        /// Same order as SetExplorerFileToOpen: store the file first, then add the explorer and
        /// player pair.
        /// </summary>
        public void OpenCampdenExperiment(string dataFile)
        {
            this.explorerDataFileToOpen = dataFile;
            this.OpenCampdenExplorer();
        }

        /// <summary>
        /// Reloads the vendor-specific paths from the ini file so the dialog shows current values.
        /// On OK it saves the core, vendor and Panlab path groups, pushes them into SetPaths and
        /// the live explorer, and informs InstrumentControl of the recorder path. Cancel changes
        /// nothing.
        /// </summary>
        private void CmdOptionsDialogExecuted(object obj)
        {
            var options = new DlgOptions();
            if (this.globalEnvironment.ThirdPartyVendor.IsCampden())
            {
                this.applicationSettings.ReadCampdenPathsFromIni();
            }

            this.applicationSettings.ReadPanlabPathsFromIni();

            var viewModel = new DlgOptionsViewModel(this.applicationSettings, options, this.globalEnvironment.ThirdPartyVendor.IsCampden(), this.globalEnvironment.TestMode);
            options.DataContext = viewModel;

            var result = options.ShowDialog();
            if (result == true)
            {
                this.applicationSettings.PathToRackFiles = viewModel.PathToRackFiles;
                this.applicationSettings.PathToExperimenterDataFiles = viewModel.PathToExperimenterDataFiles;
                this.applicationSettings.PathToRecorderDataFiles = viewModel.PathToRecorderDataFiles;

                this.applicationSettings.SavePathsToIni();

                if (this.globalEnvironment.ThirdPartyVendor.IsCampden())
                {
                    this.applicationSettings.PathToCampdenAbetFiles = viewModel.PathToCampdenAbetFiles;
                    this.applicationSettings.PathToCampdenVideoFiles = viewModel.PathToCampdenVideoFiles;

                    this.applicationSettings.SaveCampdenPathsToIni();
                }

                // SetPaths keeps the user config path from the settings, because the dialog does
                // not return one.
                this.SetPaths(this.applicationSettings.PathToRackFiles, this.applicationSettings.PathToExperimenterDataFiles, this.applicationSettings.PathToRecorderDataFiles, this.applicationSettings.PathToUserConfigFiles);

                this.applicationSettings.PathToPanlabSmartEventFiles = viewModel.PathToPanlabSmartEventFiles;
                this.applicationSettings.PathToPanlabVideoFiles = viewModel.PathToPanlabVideoFiles;
                this.applicationSettings.IsPanlabEnabled = viewModel.IsPanlab;
                this.applicationSettings.SavePanlabPathsToIni();

                // An explorer that already exists gets the new folders through SetDataPath, since
                // Initialize has already run for it.
                if (this.instrumentControl.HasExplorer())
                {
                    var explorer = this.instrumentControl.GetExplorer();
                    var pathsInfo = new OfflineEplorerDataPaths(this.applicationSettings.PathToExperimenterDataFiles, this.applicationSettings.PathToCampdenAbetFiles, this.applicationSettings.PathToCampdenVideoFiles, this.applicationSettings.PathToPanlabSmartEventFiles, this.applicationSettings.PathToPanlabVideoFiles, this.applicationSettings.PathToRecorderDataFiles);
                    var explorerOptions = new OfflineExplorerOptions(this.applicationSettings.IsPanlabEnabled);
                    explorer.SetDataPath(pathsInfo, explorerOptions);
                }

                this.instrumentControl.RecorderDataFilePathChanged(this.applicationSettings.PathToRecorderDataFiles);
            }
        }

        private bool CmdOptionsDialogCanExecute(object obj)
        {
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        /// <summary>
        /// After a file opens, the explorer's ports reflect that file. Its node's data ports are
        /// therefore cleared and rebuilt, each out port's stream ID is stamped with the explorer's
        /// ID, and the replay clock is reset to 00:00:00.
        /// </summary>
        private void OnEvtExplorerFileOpened(ExplorerFileOpenedEventArgs e)
        {
            this.isExplorerFileOpened = true;

            var node = this.diagramNodeHandler.GetNodeForInstrument(e.Instrument.ID);            

            Node parentNode = node;
            this.ClearDataPorts(parentNode);

            this.CreateDataPorts(parentNode, e.Instrument);
            
            foreach (var dataOutPort in e.Instrument.Ports.GetDataOutPorts())
            {
                dataOutPort.OutPortStreamSettings.StreamID.SetSourceInstrument(e.Instrument.ID);
            }
            
            ((DiagramNodeHandler)this.diagramNodeHandler).SetReplayerNodeConnected(parentNode);
            
            this.DispatcherTime = 0;
        }

        /// <summary>
        /// Removes the old player nodes and then adds one player per synchronized video file,
        /// sending each file to its player. For example, two files give two players, with the
        /// second placed one step lower than the first.
        /// </summary>
        private void OnEvtExplorerVideoFilenamesChanged(ExplorerVideoFilenamesEventArgs e)
        {
            this.RemoveExplorerAndVideoPlayerSyncConnection();
            if (e.HasSynchronizedVideo)
            {
                foreach (var file in e.SynchronizedVideoFiles)
                {
                    MainWindowViewModel.SetFilenamesInSyncMessage(this.SetUpCampdenExperiment(), file);
                }
            }
        }

        private bool CmdAboutDialogCanExecute(object obj)
        {
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        private void CmdAboutDialogExecuted(object obj)
        {
            var aboutDialog = new DlgAbout();
            var dialogViewModel = new DlgAboutViewModel() { ProgramName = Assembly.GetExecutingAssembly().GetName().Name };

            if (this.applicationSettings?.AnalyzerEdition == EnEdition.BetaScreen)
            {
                dialogViewModel.Edition = "Beta-Screen Edition";
            }

            dialogViewModel.ProcessorArchitecture = Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture.ToString();

            dialogViewModel.ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            aboutDialog.DataContext = dialogViewModel;
            aboutDialog.ShowDialog();
        }

        private bool CmdNodeEditLabelCanExecute(object obj)
        {
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        /// <summary>
        /// Acts only when exactly one item is selected and it is a Node. On OK the new name is
        /// written to the node content and the instrument, and the docking header uses the
        /// shortened form. Cancel leaves everything unchanged.
        /// </summary>
        private void CmdNodeEditLabelExecuted(object obj)
        {
            if (this.diagramView.SelectionList.Count == 1)
            {
                if (this.diagramView.SelectionList[0] is Node node)
                {
                    var content = (InstrumentNodeContent)node.Content;
                    var inputDialog = new InputDialog();
                    var inputDialogViewModel = new InputDalogViewModel() { TitleVisible = false, PromptText = "Please enter a name for the instrument:", InputText = content.UserDefinedInstrumentName };
                    inputDialog.DataContext = inputDialogViewModel;
                    var result = inputDialog.ShowDialog();

                    if (result == true)
                    {
                        content.UserDefinedInstrumentName = inputDialogViewModel.InputText;
                        var iSolnenorSuiteInstrument = (InstrumentBase)content.Instrument;
                        iSolnenorSuiteInstrument.SetUserDefinedName(content.UserDefinedInstrumentName);
                        DockingManager.SetHeader(iSolnenorSuiteInstrument.UI, content.ShortenedUserDefinedInstrumentName);
                    }
                }
            }
        }

        /// <summary>
        /// Reads false when no InstrumentControl exists. The setter writes straight through to
        /// InstrumentControl, so it needs SetMainVariables to have run.
        /// </summary>
        public override bool IsDataAcquisitionRunning
        {
            get => this.instrumentControl == null
                ? false
                : this.instrumentControl.IsDataAcquisitionStarted;
            set
            {
                this.instrumentControl.IsDataAcquisitionStarted = value;
                this.OnChanged("IsDataAcquisitionRunning");
            }
        }

        public int BranelorSpinnerState
        {
            get
            {
                return this.branelorSpinnerState;
            }

            set
            {
                this.branelorSpinnerState = value;
                this.OnChanged("BranelorSpinnerState");
            }
        }

        /// <summary>
        /// The stored time is divided by 1,000,000 to get whole seconds and then split up. For
        /// example, 3,725,000,000 gives 3725 s, which is "01:02:05". Hours are not wrapped at 24.
        /// </summary>
        public string DispatcherTimeString
        {
            get
            {
                var time = this.dispatcherTime / 1000000;
                var hh = (int)(time / 3600);
                var mm = (int)(time / 60) % 60;
                var ss = (int)(time % 60);
                return $"{hh:00}:{mm:00}:{ss:00}";
            }
        }

        /// <summary>
        /// Also notifies DispatcherTimeString, which is derived from this value.
        /// </summary>
        public long DispatcherTime
        {
            get
            {
                return this.dispatcherTime;
            }

            set
            {
                this.dispatcherTime = value;
                this.OnChanged("DispatcherTime");
                this.OnChanged("DispatcherTimeString");
            }
        }

        /// <summary>
        /// Raised by an explorer when processing begins. It shows the spinner, starts processing in
        /// InstrumentControl and locks connection editing until OnEvtDispatcherFinished.
        /// </summary>
        private void EvtPrepareInstrumentDataProcessing(StartDataProcessingEventArgs e)
        {
            this.BranelorSpinnerState = 1;
            this.instrumentControl.StartDataProcessing(e);

            this.diagramNodeHandler.EnableConnections(false);
        }

        /// <summary>
        /// Undoes the palette locks that HandleSpecialInstruments applied for this kind of
        /// instrument, unregisters the instrument and removes its docked window if one is open. The
        /// diagram node itself is not removed here.
        /// </summary>
        public void RemoveInstrument(InstrumentNodeContentBase content)
        {
            if (content.DeviceCategory == ExtensionEnumerations.DeviceCategory.Explorer)
            {
                this.HandleExplorerNodeRemoval();
                this.symbolPaletteHandler.EnableDataSourcesPalette(true);
            }

            if (content.PaletteCategory == ExtensionEnumerations.PaletteCategory.Recorders)
            {
                this.symbolPaletteHandler.EnableRecorderPalette(true);
            }

            if (content.PaletteCategory == ExtensionEnumerations.PaletteCategory.PrototypingSoftware)
            {
                this.symbolPaletteHandler.EnableVideoPalette(true);
            }

            if (content.UniqueName == "BetaScreenInstrumentAnalyzer")
            {
                this.symbolPaletteHandler.EnableSingleInstrument(content.UniqueName, true);
            }

            this.instrumentControl.RemoveInstrument(content.Instrument);
            if (content.Instrument.Settings.IsInstrumentWindowOpen)
            {
                this.dockingManager.Children.Remove(content.InstrumentUI);
            }
        }

        /// <summary>
        /// Clearing isExplorerFileOpened disables CmdExplore until another explorer opens a file.
        /// </summary>
        private void HandleExplorerNodeRemoval()
        {
            this.isExplorerFileOpened = false;
            this.symbolPaletteHandler.HandleExplorerNodeRemoval();
        }

        private bool CmdClearExperimentCanExecute(object obj)
        {
            return this.instrumentControl == null || !this.instrumentControl.IsDataAcquisitionStarted;
        }

        private void CmdClearExperimentExecuted(object obj)
        {
            this.ClearExperiment();
        }

        /// <summary>
        /// Every instrument except VideoPlayer-category ones is passed to RemoveInstrument, and
        /// then all diagram nodes are cleared.
        /// </summary>
        private void ClearExperiment()
        {
            foreach (var content in this.diagramNodeHandler.GetInstrumentContents())
            {
                if (content.DeviceCategory == ExtensionEnumerations.DeviceCategory.VideoPlayer)
                {
                    continue;
                }

                this.RemoveInstrument(content);
            }

            this.diagramNodeHandler.ClearDiagram();
        }

        /// <summary>
        /// Stops the recording state, disables the recorder and sets the error text on the UI
        /// thread. Invoke is used only when the event arrives on another thread, and it waits for
        /// the UI update.
        /// </summary>
        private void OnRecorderError(RecorderErrorEventArgs e)
        {
            this.IsRecorderRecording = false;
            this.instrumentControl.EnableRecorder(false);

            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.BufferFullMessage(e.Message);
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() => this.BufferFullMessage(e.Message)));
        }

        private void BufferFullMessage(string message)
        {
            this.RecorderErrorMessage = "Recorder Error: " + message;
            this.IsRecorderError = true;
        }

        private bool CmdLoadExperimentCanExecute(object obj)
        {
            return this.instrumentControl != null && !this.IsDataAcquisitionRunning;
        }

        /// <summary>
        /// An empty path means the dialog was cancelled or returned no name. The wait cursor is
        /// reset in finally, so a failed load does not leave it stuck.
        /// </summary>
        private void CmdLoadExperimentExecuted(object obj)
        {
            var fileNameFromDialog = this.ShowLoadSetupDialog();

            if (fileNameFromDialog.Item1 != string.Empty)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.LoadExperimentSetup(fileNameFromDialog);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }

        /// <summary>
        /// Returns the full path in the rack folder and the description, or two empty strings on
        /// cancel or when no file was chosen.
        /// </summary>
        private Tuple<string, string> ShowLoadSetupDialog()
        {
            var dialog = new DlgLoadAnalyzerSetup();
            var experimentSetupList = this.GetExperimentFileInfoList();
            var viewModel = new DlgLoadAnalyzerSetupViewModel(this.rackFilePath, experimentSetupList, dialog);
            dialog.DataContext = viewModel;
            var dlgState = dialog.ShowDialog();
            if (dlgState == true)
            {
                var fileNameForDirectory = viewModel.GetFileName();
                var dir = fileNameForDirectory != string.Empty ? Path.Combine(this.rackFilePath, fileNameForDirectory) : string.Empty;
                return Tuple.Create(dir, viewModel.GetDescription());
            }

            return Tuple.Create(string.Empty, string.Empty);
        }

        /// <summary>
        /// Lists the .msa setups in the rack folder for the load dialog, each with an optional
        /// preview taken from a .png of the same base name. A missing folder gives an empty list.
        /// </summary>
        private List<ExperimentFileInfo> GetExperimentFileInfoList()
        {
            var dirCasp = new DirectoryInfo(this.rackFilePath);
            var experimentList = new List<ExperimentFileInfo>();

            if (dirCasp.Exists)
            {
                FileInfo[] files = dirCasp.GetFiles("*.msa");
                for (var i = 0; i < files.Length; i++)
                {
                    var fi = files[i];
                    // The extension check is exact and case-sensitive, so only names ending in
                    // lower-case ".msa" are listed.
                    if (fi.Extension == ".msa")
                    {
                        try
                        {
                            var fileName = Path.GetFileName(fi.FullName);
                            var bitmapImageFileName = Path.ChangeExtension(fi.FullName, "png");
                            BitmapImage image = null;
                            // A preview that fails to load is only traced, and the setup is still
                            // listed without an image.
                            if (File.Exists(bitmapImageFileName))
                            {
                                try
                                {
                                    image = BitmapResourceTools.GetImage(bitmapImageFileName);
                                }
                                catch (Exception ex)
                                {
                                    Trace.TraceInformation("Could not create bitmap image: " + bitmapImageFileName + ", " + ex.Message);
                                }
                            }

                            // Any parse problem, such as a missing element, a non-integer Version
                            // or a bad FileDate, raises an exception that is swallowed below, so
                            // that file is silently left out.
                            var doc = XDocument.Load(fi.FullName);
                            var version = int.Parse(doc.Root.Element("Experiment").Attribute("Version").Value);
                            var descElement = doc.Root.Element("Experiment").Element("Description");
                            // Only setups that have a Description element appear in the list.
                            if (descElement != null)
                            {
                                var origFileNameElement = doc.Root.Element("Experiment").Element("OriginalFileName");
                                var experimentDescription = descElement.Value;

                                var setupFile = new ExperimentFileInfo();
                                setupFile.FileName = fileName;
                                setupFile.Description = experimentDescription;
                                setupFile.OriginalFileName = origFileNameElement.Value;
                                setupFile.SetupBitmapImage = image;

                                var fileDate = DateTime.Parse(doc.Root.Element("ExperimentSetup").Element("FileDate").Value);
                                setupFile.FileDate = fileDate;
                                experimentList.Add(setupFile);
                            }
                        }
                        catch (Exception)
                        {
                            //// Do nothing
                        }
                    }
                }
            }

            return experimentList;
        }

        /// <summary>
        /// Loads a setup file. On failure it shows the reason and keeps the current experiment. On
        /// success it clears the diagram, reports any instruments that failed, registers the loaded
        /// instruments, rebuilds the saved connections against them and redraws everything.
        /// </summary>
        public void LoadExperimentSetup(Tuple<string, string> fileNameFromDialog)
        {
            LoadResult result = this.experimentSetupPersistance.LoadFromXmlFile(fileNameFromDialog.Item1, ApplicationSettings.ConfigurationFilePath);
            if (result.LoadFailed)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Loading of Experiment Setup failed: " + result.FailReason);
            }
            else
            {
                this.ClearExperiment();

                if (result.HasFailedInstruments())
                {
                    var failedInstrumentsText = "The following instruments failed to load: \n";
                    foreach (Tuple<string, IBranelorExtensionMetadata, ISolnenorSuiteInstrument> failedInstrument in result.FailedInstruments)
                    {
                        failedInstrumentsText += failedInstrument.Item1;
                        if (failedInstrument.Item2 != null)
                        {
                            failedInstrumentsText += ": ";
                            failedInstrumentsText += failedInstrument.Item2.DisplayName;
                        }

                        // Each failed instrument is listed on its own line, with its display name
                        // after a colon when its metadata is known.
                        failedInstrumentsText += "\n";
                    }

                    StandardMessageBoxes.DisplayStandardErrorMessage(failedInstrumentsText);
                }

                foreach (Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> loadedInstrument in result.LoadedInstruments)
                {
                    this.instrumentControl.AddInstrument(loadedInstrument, true);
                }

                foreach (Connection connection in result.LoadedConnections)
                {
                    // The flag becomes true when either end of the connection belongs to a failed
                    // instrument, and such connections are skipped.
                    var loaded = false;
                    foreach (Tuple<string, IBranelorExtensionMetadata, ISolnenorSuiteInstrument> failedInstrument in result.FailedInstruments)
                    {
                        if (failedInstrument.Item3.ID.Equals(connection.InInstrument) || failedInstrument.Item3.ID.Equals(connection.OutInstrument))
                        {
                            loaded = true;
                        }
                    }

                    if (!loaded)
                    {
                        PortID inPortIDCon = connection.InPortID;
                        PortID outPortIDCon = connection.OutPortID;
                        // Saved port IDs refer to the serialized instruments, so each one is
                        // rebuilt to point at the matching newly loaded instance. IDs that match
                        // no loaded instrument keep their saved port.
                        foreach (Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> loadedInstrument in result.LoadedInstruments)
                        {
                            if (loadedInstrument.Item2.ID.Equals(connection.InInstrument))
                            {
                                inPortIDCon = new PortID(loadedInstrument.Item2, connection.InPortID.StreamType, connection.InPortID.StreamSpecificType, connection.InPortID.PortType);
                            }
                            else if (loadedInstrument.Item2.ID.Equals(connection.OutInstrument))
                            {
                                EnStreamSpecificType streamSpecType;
                                // Analog outputs of a RawDataExplorer are always rebuilt as
                                // RawDataAnalog, whatever specific type was saved.
                                if (loadedInstrument.Item2 is RawDataExplorer && connection.OutPortID.StreamType == EnStreamType.Analog)
                                {
                                    streamSpecType = EnStreamSpecificType.RawDataAnalog;
                                }
                                else
                                {
                                    streamSpecType = connection.OutPortID.StreamSpecificType;
                                }

                                outPortIDCon = new PortID(loadedInstrument.Item2, connection.OutPortID.StreamType, streamSpecType, connection.OutPortID.PortType);
                            }
                        }

                        connection.InitializeFromSerialization(connection.OutInstrument, outPortIDCon, connection.InInstrument, inPortIDCon, connection.IsHidden);
                        this.instrumentControl.AddConnection(connection);
                    }
                }

                // Sync connections are rebuilt the same way, matching instruments by ID and
                // recreating their SyncPortIDs.
                foreach (SyncConnection syncConnection in result.LoadedSyncConnections)
                {
                    var loaded = false;
                    foreach (Tuple<string, IBranelorExtensionMetadata, ISolnenorSuiteInstrument> failedInstrument in result.FailedInstruments)
                    {
                        if (failedInstrument.Item3.ID.Equals(syncConnection.InInstrument) || failedInstrument.Item3.ID.Equals(syncConnection.OutInstrument))
                        {
                            loaded = true;
                        }
                    }

                    if (!loaded)
                    {
                        SyncPortID inSyncPortIDCon = syncConnection.InSyncPortID;
                        SyncPortID outSyncPortIDCon = syncConnection.OutSyncPortID;
                        foreach (Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> loadedInstrument in result.LoadedInstruments)
                        {
                            if (loadedInstrument.Item2.ID.Equals(syncConnection.InInstrument))
                            {
                                inSyncPortIDCon = new SyncPortID(loadedInstrument.Item2, syncConnection.InSyncPortID.SyncChannelType, inSyncPortIDCon.SyncPortType = syncConnection.InSyncPortID.SyncPortType);
                            }
                            else if (loadedInstrument.Item2.ID.Equals(syncConnection.OutInstrument))
                            {
                                outSyncPortIDCon = new SyncPortID(loadedInstrument.Item2, syncConnection.OutSyncPortID.SyncChannelType, outSyncPortIDCon.SyncPortType = syncConnection.OutSyncPortID.SyncPortType);
                            }
                        }

                        syncConnection.InitializeFromSerialization(syncConnection.OutInstrument, outSyncPortIDCon, syncConnection.InInstrument, inSyncPortIDCon);
                        this.instrumentControl.AddSyncConnection(syncConnection);
                    }
                }

                this.diagramNodeHandler.ExperimentDiagramSettings = result.ExperimentDiagramSettings;
                // With false, the connections of the three stream types listed in
                // CreateDiagramFromInstrumentControl are deleted and the rest are re-established
                // before drawing. Problems creating nodes are shown as a warning, and the load
                // still continues.
                var analyzerResultTuple = this.CreateDiagramFromInstrumentControl(false);
                if (!analyzerResultTuple.IsOK())
                {
                    StandardMessageBoxes.DisplayStandardWarningMessage(analyzerResultTuple.Message);
                }

                // Takes the bare setup name, for example "Setup1" from a path ending in
                // "Setup1.msa", and records it as the current file.
                this.SetTitle(Path.GetFileName(Path.GetFileNameWithoutExtension(fileNameFromDialog.Item1)), fileNameFromDialog.Item2);

                ////set ui
                if (this.applicationSettings.RestoreDockingManager)
                {
                    // The docking layout is restored only when the setting allows it. Any
                    // exception it raises is ignored.
                    try
                    {
                        this.LoadDockingManager(fileNameFromDialog.Item1, true);
                    }
                    catch (Exception)
                    {
                        //// ignored. Error handling helps not the user
                    }
                }
            }
        }

        /// <summary>
        /// Creates nodes for all registered instruments first. Unless
        /// keepMultipleDataSourceConnections is true, it deletes connections whose out stream is
        /// ChannelMapping, NeuroRadiusExtractedSpikes or OfflineSpikeDetectorCutout, then
        /// reconnects the remaining data and sync connections inside InstrumentControl. Finally it
        /// draws the lines.
        /// </summary>
        private ResultTuple CreateDiagramFromInstrumentControl(bool keepMultipleDataSourceConnections)
        {
            var resultTuple = ResultTuple.CreateOkTuple();
            this.CreateNodesInDiagram(ref resultTuple);

            if (!keepMultipleDataSourceConnections)
            {
                // Deletions are gathered first and applied afterwards, so the connection
                // collection is not modified while it is being enumerated.
                List<Connection> removeListConnections = new List<Connection>();

                foreach (Connection instrumentConnection in this.instrumentControl.GetConnections())
                {
                    if (instrumentConnection.OutPortID.StreamSpecificType != EnStreamSpecificType.ChannelMapping
                        && instrumentConnection.OutPortID.StreamSpecificType != EnStreamSpecificType.NeuroRadiusExtractedSpikes
                        && instrumentConnection.OutPortID.StreamSpecificType != EnStreamSpecificType.OfflineSpikeDetectorCutout)
                    {
                        continue;
                    }

                    removeListConnections.Add(instrumentConnection);
                }

                foreach (Connection removeConnection in removeListConnections)
                {
                    this.instrumentControl.DeleteConnection(removeConnection);
                }

                foreach (Connection connection in this.instrumentControl.GetConnections())
                {
                    this.instrumentControl.ConnectDataProcessingInstrumentsFromConnection(connection);
                }

                foreach (SyncConnection syncConnection in this.instrumentControl.GetSyncConnections())
                {
                    this.instrumentControl.ConnectSyncInstrumentsFromConnection(syncConnection);
                }
            }

            this.CreateConnectionsInDiagram();

            return resultTuple;
        }

        /// <summary>
        /// Draws a line for each visible data connection and for each sync connection. Connections
        /// marked IsHidden stay logical only.
        /// </summary>
        private void CreateConnectionsInDiagram()
        {
            //// -------create graphical connections for all connections---------
            foreach (Connection connection in this.instrumentControl.GetConnections())
            {
                if (connection.IsHidden)
                {
                    continue;
                }

                LineConnector diagramConnection = this.CreateDiagramConnection(connection);
                this.diagramModel.Connections.Add(diagramConnection);
            }

            foreach (SyncConnection syncConnection in this.instrumentControl.GetSyncConnections())
            {
                LineConnector diagramConnection = this.CreateDiagramSyncConnection(syncConnection);
                this.diagramModel.Connections.Add(diagramConnection);
            }
        }

        private LineConnector CreateDiagramConnection(Connection connection)
        {
            return this.diagramNodeHandler.CreateDiagramConnection(connection);
        }

        private LineConnector CreateDiagramSyncConnection(SyncConnection syncConnection)
        {
            return this.diagramNodeHandler.CreateDiagramSyncConnection(syncConnection);
        }

        /// <summary>
        /// Builds a node per registered instrument and reopens its window when the saved settings
        /// say it was open. A failed node has its window flag cleared. The first failure replaces
        /// the OK tuple, and later failures are appended to it.
        /// </summary>
        private void CreateNodesInDiagram(ref ResultTuple resultTuple)
        {
            foreach (var pluginInstrument in this.instrumentControl.GetInstruments())
            {
                var createdNode = this.CreateNodeFromInstrumentPack(pluginInstrument, out var nodeResultTuple);

                if (nodeResultTuple.IsOK() && pluginInstrument.Item2.Settings.IsInstrumentWindowOpen)
                {
                    this.OpenInstrumentGui(Tuple.Create((InstrumentNodeContentBase)createdNode.Content, false));
                }
                else
                {
                    pluginInstrument.Item2.Settings.IsInstrumentWindowOpen = false;
                }

                if (!nodeResultTuple.IsOK())
                {
                    if (resultTuple.IsOK())
                    {
                        resultTuple = ResultTuple.CreateFailTuple(nodeResultTuple.Message);
                    }
                    else
                    {
                        resultTuple.AddFailMessage(nodeResultTuple.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Instruments that implement IDevice get their device ID folded into the name. Others pass
        /// null, and InstrumentControl builds the name from the unique name alone.
        /// </summary>
        private Node CreateNodeFromInstrumentPack(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> pluginInstrument, out ResultTuple resultTuple)
        {
            //// get name of instrument with device ID
            string instrumentNameWithDeviceID;
            Node createdNode = this.diagramNodeHandler.CreateNode();

            if (pluginInstrument.Item2 is IDevice device)
            {
                instrumentNameWithDeviceID = InstrumentControl.GetInstrumentNameWithDeviceID(device.GetDeviceID(), pluginInstrument.Item1.UniqueName);
            }
            else
            {
                instrumentNameWithDeviceID = InstrumentControl.GetInstrumentNameWithDeviceID(null, pluginInstrument.Item1.UniqueName);
            }

            resultTuple = this.HandlePackInstrumentWithNode(createdNode, instrumentNameWithDeviceID, pluginInstrument);

            return createdNode;
        }

        private bool CmdSaveExperimentCanExecute(object obj)
        {
            // The null-conditional makes a missing InstrumentControl compare as null > 0, which is
            // false, so Save stays disabled.
            return this.instrumentControl?.GetNumberOfInstruments() > 0 && !this.instrumentControl.IsDataAcquisitionStarted;
        }

        /// <summary>
        /// With a current file, the description is reused and Item1 stays empty, so the rename
        /// block is skipped and the file is simply overwritten. With no current file the Save As
        /// dialog asks for a name. Invalid file characters are replaced with '_' after a warning. A
        /// cancelled dialog leaves the name empty, so nothing is saved.
        /// </summary>
        private void CmdSaveExperimentExecuted(object obj)
        {
            var fileNameFromDialog = Tuple.Create(string.Empty, this.currentRackFileDescription ?? string.Empty);
            if (this.currentRackFileName == string.Empty)
            {
                fileNameFromDialog = this.ShowSetupSaveAsDialog();
            }

            if (fileNameFromDialog.Item1 != string.Empty)
            {
                if (StringTools.ContainsInvalidFileChars(fileNameFromDialog.Item1))
                {
                    StandardMessageBoxes.DisplayStandardWarningMessage("The given file name contains invalid characters. They are replaced by an '_'");
                }

                fileNameFromDialog = Tuple.Create(StringTools.ReplaceInvalidFileChars(fileNameFromDialog.Item1, '_'), fileNameFromDialog.Item2);
                // SetNewFilename decides whether the name can be used. A false result cancels the
                // save.
                if (!this.SetNewFilename(fileNameFromDialog, "msa"))
                {
                    return;
                }
            }

            ////Save current file
            if (this.currentRackFileName != string.Empty)
            {
                this.SaveCurrentExperiment(fileNameFromDialog, "msa");
            }
        }

        private bool CmdSaveExperimentAsCanExecute(object obj)
        {
            return this.instrumentControl?.GetNumberOfInstruments() > 0 && !this.instrumentControl.IsDataAcquisitionStarted;
        }

        /// <summary>
        /// Always asks for a name and saves only if a name was given and SetNewFilename accepts it.
        /// Unlike Save, invalid file characters are not replaced here.
        /// </summary>
        private void CmdSaveExperimentAsExecuted(object obj)
        {
            Tuple<string, string> fileNameFromDialog = this.ShowSetupSaveAsDialog();

            if (fileNameFromDialog.Item1 != string.Empty)
            {
                if (!this.SetNewFilename(fileNameFromDialog, "msa"))
                {
                    return;
                }

                this.SaveCurrentExperiment(fileNameFromDialog, "msa");
            }
        }

        /// <summary>
        /// Writes the setup XML. The docking layout is saved beside it under the current file name
        /// only when that write succeeded and layout restoring is enabled. Layout errors are
        /// ignored.
        /// </summary>
        private void SaveCurrentExperiment(Tuple<string, string> fileNameFromDialog, string fileNameBaseExtension)
        {
            var succeeded = this.WriteSetupXmlFile(fileNameFromDialog.Item2, fileNameBaseExtension);

            if (this.applicationSettings.RestoreDockingManager && succeeded)
            {
                var currentConfigFile = Path.Combine(this.rackFilePath, this.currentRackFileName);

                try
                {
                    this.SaveDockingManager(currentConfigFile);
                }
                catch (Exception)
                {
                    //// ignored. Error handling helps not the user
                }
            }
        }

        /// <summary>
        /// Prepares the Save As dialog in the rack folder, creating the folder if it is missing. If
        /// creation throws DirectoryNotFoundException, the dialog points to the app folder under
        /// the user's personal folder instead, and other exceptions propagate. The default name is
        /// "Rack" when no setup is current.
        /// </summary>
        private Tuple<string, string> ShowSetupSaveAsDialog()
        {
            var saveAsDialog = new DlgSaveAnalyzerSetup();
            var viewModel = new DlgSaveAnalyzerSetupViewModel();
            viewModel.ExpSetupDirectory = this.rackFilePath;

            if (!Directory.Exists(this.rackFilePath))
            {
                try
                {
                    Directory.CreateDirectory(this.rackFilePath);
                }
                catch (DirectoryNotFoundException)
                {
                    viewModel.ExpSetupDirectory = ConfigFileHelper.GetSpecialFolderFileBasePath(Environment.SpecialFolder.Personal, Assembly.GetExecutingAssembly().GetName().Name);
                }
            }

            viewModel.SetupFileExtension = "msa";
            if (this.currentRackFileName == string.Empty)
            {
                viewModel.BaseFileName = "Rack";
            }
            else
            {
                viewModel.BaseFileName = Path.GetFileNameWithoutExtension(this.currentRackFileName);
                viewModel.Description = (this.currentRackFileDescription != null) ? this.currentRackFileDescription : string.Empty;
            }

            saveAsDialog.DataContext = viewModel;
            var dlgState = saveAsDialog.ShowDialog();
            if (dlgState == true)
            {
                var description = (viewModel.Description != null) ? viewModel.Description : string.Empty;
                // A null description from the dialog becomes an empty string, so callers can test
                // the tuple's items against string.Empty.
                return Tuple.Create(viewModel.BaseFileName, description);
            }

            return Tuple.Create(string.Empty, string.Empty);
        }

        /// <summary>
        /// Set caption bar title
        /// </summary>
        /// <param name="fileName">Name of the setup file shown after the program name.</param>
        /// <param name="fileDescription">Optional description of the setup</param>
        public override void SetTitle(string fileName, string fileDescription)
        {
            // Shows "ProgramName - name" in the window caption, or just the program name when the
            // name is null or empty. It also stores the name and description that Save uses to
            // decide whether to ask for a file name.
            var applicationName = this.applicationSettings.ProgramName;

            var currentFileName = fileName;
            switch (currentFileName)
            {
                case null:
                    applicationName += string.Empty;
                    break;
                default:
                    if (currentFileName.Length > 0)
                    {
                        applicationName += " - " + fileName;
                    }

                    break;
            }

            Application.Current.MainWindow.Title = applicationName;
            this.currentRackFileName = fileName;

            this.currentRackFileDescription = fileDescription;
        }
    }
}
