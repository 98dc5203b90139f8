/*
 * Shared base for view models of explorers that combine a data explorer with an event display.
 * Derived classes must assign the explorer and its settings before the members that use them run:
 * OpenWithFileDialog reads and writes the settings, and HandleEventPanelSelection calls the
 * explorer. The base forwards event-panel selections to the explorer together with the event plot
 * items it currently holds. HandleOptionsChanged copies the Panlab flag from the options, and the
 * writable properties raise OnChanged so bindings refresh.
 */
using Branelor.DataInterface;
using BranelorDisplayControls.EventExplorerDisplay;
using BranelorDisplayControls.ExplorerDisplay;
using CaldaNor;
using CyriVan.MeaLayoutDisplay;
using ExplorerPlugins.Common.Panlab;
using ExplorerPlugins.Common.Panlab.PanlabUI;
using ExplorerPlugins.ValreMex;
using GalteLio.InstrumentManagement;
using WpfTools.MVVM;

namespace ExplorerPlugins.Common
{
    /// <summary>
    /// View model base of the explorers with an event display (Raw Data and Spike Explorer): the explorer, its
    /// settings, the data, event and MEA layout displays, the selected file and the Panlab options.
    /// </summary>
    public abstract class ExplorerWithEventsViewModel : ViewModelBase
    {
        #region Member variables
        /// <summary>
        /// Not assigned here; HandleEventPanelSelection dereferences it, so a derived class has to
        /// set it first.
        /// </summary>
        protected ExplorerWithEvents dataExplorer;
        /// <summary>
        /// Backs OpenWithFileDialog in both directions, so it must be set before that property is
        /// bound or read.
        /// </summary>
        protected ExplorerSettingsWithEvents dataExplorerSettings;
        protected AnalyzerOverviewZoomDisplayViewModel explorerDisplayVm;
        /// <summary>
        /// Created with the object, so ExplorerEventsViewModel and the event plot items passed to
        /// the explorer have a value from the start.
        /// </summary>
        protected EventsExplorerCtrlViewModel explorerEventsViewModel = new EventsExplorerCtrlViewModel();
        protected SettingsFileInfo settingsFileInfoOfSelectedFile;
        protected bool isPanlabEnabled;
        protected bool isPanlabActive;
        protected string currentSmartEventFileName;

        private bool hasTriggerEvents;
        /// <summary>
        /// Starts true: no analysis is running when the view model is created.
        /// </summary>
        private bool isAnalysisNotRunning = true;
        #endregion Member variables

        #region Properties
        public MeaLayoutDisplayCtrlViewModel MeaLayoutDisplayCtrlViewModel { get; protected set; }

        public EventsExplorerCtrlViewModel ExplorerEventsViewModel => explorerEventsViewModel;

        public bool HasTriggerEvents
        {
            get => hasTriggerEvents;
            set
            {
                hasTriggerEvents = value;
                OnChanged(nameof(HasTriggerEvents));
            }
        }

        public bool IsAnalysisNotRunning
        {
            get => isAnalysisNotRunning;
            set
            {
                isAnalysisNotRunning = value;
                OnChanged(nameof(IsAnalysisNotRunning));
            }
        }

        /// <summary>
        /// Read-only for bindings; the flag changes only through HandleOptionsChanged, which writes
        /// the field directly and therefore raises the notification itself.
        /// </summary>
        public bool IsPanlabEnabled => isPanlabEnabled;

        public bool OpenWithFileDialog
        {
            get => dataExplorerSettings.OpenFileWithFileDialog;
            set
            {
                dataExplorerSettings.OpenFileWithFileDialog = value;
                OnChanged(nameof(OpenWithFileDialog));
            }
        }
        #endregion Properties

        #region Methods
        public void HandleOptionsChanged(OfflineExplorerOptions options)
        {
            isPanlabEnabled = options.IsPanlabEnabled;
            OnChanged(nameof(IsPanlabEnabled));
        }

        public void HandleEventPanelSelection(EventPanelSelectionEventArgs args)
        {
            // Hands over the current plot items, so the explorer works on whatever the event view
            // model holds at the moment of selection.
            dataExplorer.HandleEventPanelSelection(args, ExplorerEventsViewModel.EventPlotItems);
        }

        /// <summary>
        /// Lets the user select the Panlab SMART event files and the video of each headstage
        /// </summary>
        /// <returns>Ok if the user confirmed the dialog</returns>
        protected static ResultTuple HandlePanlabSmartEventFileSelection(PanlabSmartEventFiles panlabSmartEventFiles)
        {
            return PanlabFileSelector.SelectSmartEventFiles(panlabSmartEventFiles);
        }
        #endregion Methods
    }
}
