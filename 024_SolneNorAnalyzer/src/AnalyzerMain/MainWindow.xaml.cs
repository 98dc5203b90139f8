using CommonGui;

namespace AnalyzerMain
{
    using CaldaNor;
    using GalteLio;
    using GalteLio.InstrumentManagement;
    using GalteLio.PluginManagement;
    using GalteLio.Persistance;
    using static GalteLio.Tools.GeneralTools;
    using NorneMex.Core.ExtensionDefinitions;
    using NorneMex.Core.Instruments.Contracts;
    using NorneMex.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using WpfTools;


    public partial class MainWindow
    {
        #region private properties
        private const string DefaultInstrumentImage = "DefaultInstrumentIcon";
        private const string DefaultInstrumentImageNotFound = "DefaultInstrumentIconNotFound.png";
        private const string DefaultImagePath = "pack://application:,,,/Resources/DefaultInstrumentIcon";
        private const string DefaultImageNotFoundPath = "pack://application:,,,/Resources/DefaultInstrumentIconNotFound.png";

        /// <summary>
        /// The symbol palette of main GUI
        /// </summary>
        private readonly SymbolPaletteHandler symbolPaletteHandler;

        /// <summary>
        /// Contains settings that can be exchanged between GUI and M#
        /// </summary>
        private readonly ExperimentDiagramSettings experimentDiagramSettings;

        /// <summary>
        /// Contains all methods for handling the dynamically created instruments (Docking in main gui)
        /// </summary>
        private readonly DockingManagerHelper dockingManagerHelper;

        /// <summary>
        /// Manages the visual elements in main GUI diagram control: connecting instruments to each other, adding nodes, etc
        /// </summary>
        private DiagramHelper diagramHelper;

        /// <summary>
        /// Manages the instrument style data, settings data and opening and closing of instrument guis (runtime data).
        /// </summary>
        private InstrumentControl instrumentControl;

        /// <summary>
        /// Provides access to command line arguments
        /// </summary>
        private AnalyzerCommandLineOptions cmdLineOptions;

        /// <summary>
        /// Saves the ExperimentSetup file string if a file to open is defined in the command line at the time when the window was loaded.
        /// This is in order to make it possible for the user to SaveAs with a new file name, thus clearing the experimentSetupFile 
        /// private member in ExperimentManagerViewModel, and he will not be prompted to save at close.
        /// </summary>
        private string experimentSetupFileAtLoadTime;
        #endregion

        /// <summary>
        /// Settings that concern GUI and M# are defined here:
        /// </summary>
        private ApplicationSettings AppSettings { get; set; }

        /// <summary>
        /// Common constructor for all Solnenor Suite GUIs.
        /// </summary>
        public MainWindow()
        {
            // Parse the command line arguments:
            cmdLineOptions = new AnalyzerCommandLineOptions(Environment.GetCommandLineArgs());

            // The value is a name that may be relative; after the settings are read it is combined
            // with PathToRackFiles.
            if (cmdLineOptions.ExperimentSetupOption.IsMatched)
            {
                experimentSetupFileAtLoadTime = (string)cmdLineOptions.ExperimentSetupOption.Value;
            }
            else
            {
                // Empty rather than null, so the later Length checks need no null test.
                experimentSetupFileAtLoadTime = string.Empty;
            }

            // This line must be at the top.
            var mainWindowModel = new MainWindowViewModel();
            // ViewModel reads DataContext back, so every handler below relies on it staying a
            // MainWindowViewModel.
            this.DataContext = mainWindowModel;

            mainWindowModel.CurrentTheme = NorneMex.Core.Instruments.Accessories.VisualAppearance.Theme.BlueLight;

            // Read GUI settings from .ini-file:
            AppSettings = new ApplicationSettings();

            // Needs AppSettings, so it must follow the settings construction. For example,
            // "setup.xml" becomes "<PathToRackFiles>\setup.xml". A rooted value is returned
            // unchanged by Path.Combine.
            if (0 < experimentSetupFileAtLoadTime.Length)
            {
                experimentSetupFileAtLoadTime = Path.Combine(AppSettings.PathToRackFiles, experimentSetupFileAtLoadTime);
            }

            // Named XAML elements such as DockingManagerMain, DiagramControlMain and DiagramView
            // exist only after this call, so everything below that uses them must stay after it.
            this.InitializeComponent();

            // Read file at application start
            this.Loaded += MainWindow_Loaded;

            // Save GUI settings when we close.
            this.Closed += MainWindow_Closed;

            // Check if instruments are streaming and maybe don't close.
            this.Closing += MainWindow_Closing;

            dockingManagerHelper = new DockingManagerHelper(DockingManagerMain, DiagramControlMain);
            dockingManagerHelper.InitDockingManager();

            //----------------------------------------------------------------
            // Create instrument control, and start instrument control pattern
            //----------------------------------------------------------------
            instrumentControl = new InstrumentControl();

            //--------------------------
            // Create the DiagramControl
            //--------------------------
            var diagramNodeHandler = new DiagramNodeHandler(DiagramControlMain, (Syncfusion.Windows.Diagram.ConnectorType)AppSettings.DiagramConnectorType, AppSettings.IsLineRoutingEnabled);

            // InitDiagramControl runs before the handlers are attached, so events raised during
            // initialization are not received here.
            diagramHelper = new DiagramHelper(DiagramView,
                                              DiagramControlMain,
                                              diagramNodeHandler,
                                              instrumentControl);
            diagramHelper.InitDiagramControl();

            // We need to catch any action performed on the DiagramControl that are not initiated from DiagramControl itself.
            diagramHelper.EvtAddInstrumentNode += Evt_AddInstrumentNode;
            diagramHelper.EvtOpenInstrumentGui += Evt_OpenInstrumentGui;
            diagramHelper.EvtRemoveInstrumentNode += Evt_RemoveInstrumentNode;
            diagramHelper.EvtConnectorDragEnd += Evt_ConnectorDragEnd;

            //------------------------------------------
            // Gather instrument plugin and show in TreeView
            //------------------------------------------

            var allSubPaths = new List<string> { "ExplorerPlugins.dll", }; // This directory contains explorer plugins.
            // Plugins are located relative to this executable, using the listed sub paths.
            var _instrumentBootstrapper = InstrumentBootstrapper.GetInstance(System.Reflection.Assembly.GetExecutingAssembly().Location, allSubPaths);

            //------------------------------------------
            // Create the Symbol Palette Handling object:
            //------------------------------------------
            this.symbolPaletteHandler = new SymbolPaletteHandler(DiagramControlMain,
                                                                 DefaultImagePath,
                                                                 DefaultImageNotFoundPath,
                                                                 _instrumentBootstrapper.PluginPath,
                                                                 AppSettings.AnalyzerEdition);

            var result = _instrumentBootstrapper.Start(out string errorMessage);

            // On failure the palettes stay empty, but construction continues and the window still
            // opens.
            if (!result.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(result.Message);
            }
            else
            {
                // Explorers = All that are === "Explorer"
                Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, SortedDictionary<string, List<IBranelorExtensionMetadata>>> instrumentsToBeAdded;

                // Add all explorers in the Explorer palette (categorized in one subtype per instrument)
                if (cmdLineOptions.IsDebugMode)
                {
                    instrumentsToBeAdded = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.PlotInstruments) && x.OperationMode == "Analyzer" && CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
                }
                else
                {
                    instrumentsToBeAdded = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.DeviceCategory == ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.PlotInstruments) && x.OperationMode == "Analyzer" && CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
                }

                // Only the grouped dictionary is used here. Load messages in Item1 are shown only
                // for the general instruments in PackageGeneralInstruments.
                symbolPaletteHandler.AddExplorerToPalette(instrumentsToBeAdded.Item2);

                // Load all video player. The code is debug/release mode independend!
                if (cmdLineOptions.GetThirdPartyVendor() == "Campden")
                {
                    instrumentsToBeAdded = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.PaletteCategory == ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.PlotInstruments) && x.OperationMode == "Analyzer" && CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
                }
                else
                {
                    instrumentsToBeAdded = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.PaletteCategory == ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.PlotInstruments) && x.UniqueName == "BranelorVideoPlayer" && x.OperationMode == "Analyzer" && CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
                }

                symbolPaletteHandler.AddVideosToPalette(instrumentsToBeAdded.Item2);

                // Runs last, after explorers and videos have been added to the palette.
                PackageGeneralInstruments();

            }

            //------------------
            // ExperimentDiagram
            //------------------
            this.experimentDiagramSettings = new ExperimentDiagramSettings();
            diagramNodeHandler.SetExperimentDiagramSettings(this.experimentDiagramSettings);

            //-----------------------------
            // Define program environment:
            //-----------------------------
            var environment = new GlobalEnvironment();
            // Name and version come from this assembly. They are independent of
            // AppSettings.ProgramName, which depends on the edition.
            environment.ProgramName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            environment.ProgramVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            environment.ProcessorArchitecture = System.Reflection.Assembly.GetExecutingAssembly().GetName().ProcessorArchitecture;
            environment.InstanceIndex = 0;

            // Check for the DebugRelease and TestMode condition
            environment.DebugMode = cmdLineOptions.IsDebugMode;
            environment.TestMode = cmdLineOptions.IsTestMode;
            environment.TraceLevel = cmdLineOptions.GetTraceLevel();
            var vendor = cmdLineOptions.GetThirdPartyVendor();
            // The vendor is null when none was given on the command line.
            if (vendor != null)
            {
                environment.ThirdPartyVendor.Add(vendor);
            }

            // Panlab comes from the ini setting, not the command line, so the list can hold both a
            // command-line vendor and Panlab.
            if (AppSettings.IsPanlabEnabled)
            {
                environment.ThirdPartyVendor.Add("Panlab");
            }

            //-------------------------------------
            // Now we know everything about setups. 
            // Set these variables to viewmodel:
            //-------------------------------------
            mainWindowModel.SetMainVariables(instrumentControl,
                                             DiagramView,
                                             diagramNodeHandler,
                                             DockingManagerMain,
                                             symbolPaletteHandler,
                                             0,
                                             experimentDiagramSettings,
                                             DiagramControlMain,
                                             AppSettings,
                                             environment);  // This function also sets InstrumentNamesDictionary to instrumentControl objects' InstrumentNamesDictionary.

            // The paths are handed over once here; later changes to AppSettings are not passed on
            // by this class.
            mainWindowModel.SetPaths(AppSettings.PathToRackFiles, AppSettings.PathToExperimenterDataFiles, AppSettings.PathToRecorderDataFiles, AppSettings.PathToUserConfigFiles);

            mainWindowModel.SetTitle(string.Empty, string.Empty);
        }

        /// <summary>
        /// This handler catches the MouseButtonEvent from Diagram. 
        /// This event is risen if the Node is not a valid parameter or result type, e.g. if Node's value is true.
        /// If ResultOk is false show the error as StandardErrorMessage. 
        /// In this case the diagram connector is reverted too.
        /// </summary>
        /// <param name="args"></param>
        private void Evt_ConnectorDragEnd(ConnectorDragEndResultEventArgs args)
        {
            // Only failures are reported; a successful drag shows nothing.
            if (!args.ResultOk)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(args.ErrorMessage);
            }
        }

        private void Evt_RemoveInstrumentNode(InstrumentNodeContentBase node)
        {
            // A node that is not an InstrumentNodeContent reaches RemoveInstrument as null.
            var instrumentNodeContent = node as InstrumentNodeContent;
            this.ViewModel.RemoveInstrument(instrumentNodeContent);
        }

        /// <summary>
        /// <para>Instrument gui will be opened from CommandManager (context menu), by pressing key, clicking on instrument.</para>
        /// <para>We need to catch this event and change mouse cursor while GUI is being loaded.</para>
        /// </summary>
        /// <param name="args"></param>
        private void Evt_OpenInstrumentGui(Tuple<InstrumentNodeContentBase, bool> args)
        {
            // There is no catch, so exceptions propagate, but the finally block still clears the
            // wait cursor.
            try
            {
                // Set mouse cursor to wait cursor.
                Mouse.OverrideCursor = Cursors.Wait;

                this.ViewModel.OpenInstrumentGui(args);
            }
            finally
            {
                // Reset mouse cursor to normal mouse cursor.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// After user has selected an instrument, it will be added to the Diagram panel as a node.
        /// </summary>
        /// <param name="args"></param>
        private void Evt_AddInstrumentNode(AddInstrumentNodeEventArgs args)
        {
            // The override is later reset to the window's cursor captured here.
            Cursor normalMouseCursor = this.Cursor;

            try
            {
                // Set mouse cursor to wait cursor.
                Mouse.OverrideCursor = Cursors.Wait;

                AddInstrumentNode_Private(args.Node, args.LabelTag, args.Guid, args.InstrumentNameWithDeviceID);
            }
            catch (TypeLoadException e)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage($"Error creating instrument object {e.Message}");
            }
            catch (Exception ex)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage($"Error creating instrument {ex.Message}");
            }
            finally
            {
                // Reset mouse cursor to normal mouse cursor.
                Mouse.OverrideCursor = normalMouseCursor;
            }
        }

        /// <summary>
        /// Restore the window size and position from the application settings.
        /// </summary>
        private void PositionWindow()
        {
            // When RestoreMainWindow is false, the size and position from XAML remain.
            if (AppSettings.RestoreMainWindow)
            {
                if (AppSettings.WindowWidth > 0)
                {
                    Width = AppSettings.WindowWidth;
                }
                else
                {
                    // A width or height of 0 or less falls back to 800, which differs from the ini
                    // defaults of 900x600.
                    Width = 800;
                }

                if (AppSettings.WindowHeight > 0)
                {
                    Height = AppSettings.WindowHeight;
                }
                else
                {
                    Height = 800;
                }

                var screenWidth = SystemParameters.VirtualScreenWidth;

                // Only the left edge is checked against the virtual screen width; the top is not
                // checked against the height. For example, with a virtual width of 1920, a left of
                // 3000 resets the window to 0,0.
                if (AppSettings.WindowLeft < screenWidth)
                {
                    // Coordinates down to -4 are kept, and anything at -5 or below becomes 0.
                    Top = AppSettings.WindowTop > -5 ? AppSettings.WindowTop : 0;
                    Left = AppSettings.WindowLeft > -5 ? AppSettings.WindowLeft : 0;
                }
                else
                {
                    Top = 0;
                    Left = 0;
                }
            }
        }

        /// <summary>
        /// Handle closing event
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling here also stops Closed from being raised, so the window settings are not
            // saved.
            if (ViewModel.IsDataAcquisitionRunning)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage("Cannot close program: Please stop data acquisition first");
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Use this function to save data about gui in .ini-files.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Save window position and size
            AppSettings.WindowWidth = (int)this.Width;
            // Width, height and position are doubles and are truncated to int for the ini file.
            AppSettings.WindowHeight = (int)this.Height;
            AppSettings.WindowTop = (int)this.Top;
            AppSettings.WindowLeft = (int)this.Left;

            try
            {
                // Only UnauthorizedAccessException is swallowed, so a write-protected ini file
                // does not break shutdown. Other exceptions propagate.
                AppSettings.SaveGuiToIni();
            }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Used in Evt_AddInstrumentNode
        /// </summary>
        private void AddInstrumentNode_Private(Syncfusion.Windows.Diagram.Node node, string labelTag, Guid guid, string instrumentNameWithDeviceID)
        {
            var resultToAdd = ViewModel.AddInstrumentNode(node, labelTag, guid, instrumentNameWithDeviceID);
            if (!resultToAdd.IsOK())
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(resultToAdd.Message);
            }
        }

        /// <summary>
        /// Returns null if DataContext holds anything other than a MainWindowViewModel.
        /// </summary>
        private MainWindowViewModel ViewModel => DataContext as MainWindowViewModel;

        /// <summary>
        /// Handles the loaded event
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Stuff to do when GUI has loaded.
            PositionWindow();

            // Campden always opens its experiment. Otherwise a file is opened only when the
            // auto-load option was given.
            if (cmdLineOptions.GetThirdPartyVendor() == "Campden")
            {
                ViewModel.OpenCampdenExperiment(cmdLineOptions.GetFileToOpen());
            }
            else
            {
                if (cmdLineOptions.AutoLoadRawDataExplorer.IsMatched)
                {
                    ViewModel.SetExplorerFileToOpen(cmdLineOptions.GetFileToOpen(), cmdLineOptions.AutoLoadRawDataExplorer.IsMatched);
                }
            }

            // See if command line has a valid ExperimentSetup file to load. If so load it.
            if (0 < experimentSetupFileAtLoadTime.Length)
            {
                // A setup file that does not exist is skipped without a message.
                if (File.Exists(experimentSetupFileAtLoadTime))
                {
                    var loadParameters = new Tuple<string, string>(experimentSetupFileAtLoadTime, null);
                    ViewModel.LoadExperimentSetup(loadParameters);
                }
            }
        }

        private void PackageGeneralInstruments()
        {
            Tuple<List<Tuple<string, IBranelorExtensionMetadata>>, SortedDictionary<string, List<IBranelorExtensionMetadata>>> result;

            // Outside test mode, instruments tagged "TestMode" are excluded. In test mode they are
            // listed like the rest.
            if (!cmdLineOptions.IsTestMode)
            {
                result = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.PlotInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ExchangeInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.AlgorithmInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.CommunicationInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ComplexMaths) &&
                                                                                                     x.PaletteCategory != ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.PlotInstruments) &&
                                                                                                     x.StatusTag != "TestMode" &&
                                                                                                     x.OperationMode == "Analyzer" &&
                                                                                                     CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
            }
            else
            {
                result = InstrumentFactory.GetAllInstrumentDescriptionsGroupedByPaletteCategory(x => x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.PlotInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ExchangeInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.AlgorithmInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.CommunicationInstruments) &&
                                                                                                     x.DeviceCategory != ExtensionEnumerations.GetDeviceCategoryString(ExtensionEnumerations.DeviceCategory.ComplexMaths) &&
                                                                                                     x.PaletteCategory != ExtensionEnumerations.GetPaletteCategoryDisplayString(ExtensionEnumerations.PaletteCategory.PlotInstruments) &&
                                                                                                     x.OperationMode == "Analyzer" &&
                                                                                                     CheckWhetherToPlotInstrument(x, AppSettings.AnalyzerEdition));
            }

            // Messages are joined with no separator and shown in a single box, only when there is
            // at least one.
            string exceptionMessage = string.Empty;
            foreach (var item in result.Item1)
            {
                exceptionMessage += item.Item1;
            }

            if (exceptionMessage != string.Empty)
            {
                StandardMessageBoxes.DisplayStandardErrorMessage(exceptionMessage);
            }

            symbolPaletteHandler.AddInstrumentsToPalette(result.Item2);
        }

        /// <summary>
        /// The BetaScreen edition offers only the three instruments listed. Every other edition
        /// offers all instruments.
        /// </summary>
        private bool CheckWhetherToPlotInstrument(IBranelorExtensionMetadata instrument, EnEdition edition)
        {
            switch (edition)
            {
                case EnEdition.BetaScreen:
                    switch (instrument.UniqueName)
                    {
                        case "RawDataExplorer":
                        case "OfflineFilterInstrument":
                        case "BetaScreenInstrumentAnalyzer":
                            return true;
                        default:
                            return false;
                    }

                default:
                    return true;
            }
        }

        private void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            MainMenuPopup.PlacementTarget = MenuButton;
            MainMenuPopup.IsOpen = true;
        }

        /// <summary>
        /// Prevent user from docking tool windows outside the space available
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DockingManagerMain_OnDockStateChanging(FrameworkElement sender, Syncfusion.Windows.Tools.Controls.DockStateChangingEventArgs e)
        {
            // The check is shared with the helper so that any docking manager applies the same
            // limits.
            DockingManagerHelper.HandleDockStateChanging(sender, e);
        }
    }
}
