using CyriVan.MeaLayoutDisplay;
using Branelor.MeaConfigurations;
using System;
using System.Collections.ObjectModel;
using System.Media;
using System.Windows;
using WpfTools.MVVM;
using YAXLib;

namespace CyriVan
{
    /// <summary>
    /// ViewModel class of Panel Menu Control Center
    /// </summary>
    public class MultiwellLayoutViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until one of the initialize methods runs; the click handler and the lookups read
        /// it.
        /// </summary>
        private MeaLayout meaLayout = null;

        private int rows;
        public int Rows
        {
            get { return rows; }
            set
            {
                rows = value;
                OnChanged("Rows");
            }
        }

        private int columns;
        public int Columns
        {
            get { return columns; }
            set
            {
                columns = value;
                OnChanged("Columns");
            }
        }

        private Size cellSize;
        public Size CellSize
        {
            get { return cellSize; }
            set
            {
                cellSize = value;
                OnChanged("CellSize");
            }
        }

        private ButtonPanelViewModel.EnButtonPanelType buttonPanelType;
        private MultiwellLayoutSettings multiwellLayoutSettings;
        private bool isMultiwellLayoutEnabled;
        private bool isArrayLayoutEnabled;
        /// <summary>
        /// Multiwell Display Items
        /// </summary>
        public ObservableCollection<MultiwellLayoutItem> MultiwellPanels { get; set; }

        public int LayoutRows
        {
            get
            {
                // A single panel reports its own grid size; otherwise an 8 by 8 grid is assumed.
                if (MultiwellPanels.Count == 1)
                    return MultiwellPanels[0].ButtonPanelViewModel.Rows;

                return 8;
            }
        }
        public int LayoutColumns
        {
            get
            {
                if (MultiwellPanels.Count == 1)
                    return MultiwellPanels[0].ButtonPanelViewModel.Columns;

                return 8;
            }
        }


        /// <summary>
        /// Multiwell Layout:
        /// True: The multiwell layout (16 Wells) is enabled and displayed
        /// False: The multiwell layout is disabled and never displayed. No member of MultiwellPanels is displayed.
        /// </summary>
        public bool IsMultiwellLayoutEnabled
        {
            get
            {
                return isMultiwellLayoutEnabled;
            }
            set
            {
                // Stores the flag only; unlike IsArrayLayoutEnabled no change notification is
                // raised.
                isMultiwellLayoutEnabled = value;
            }
        }

        /// <summary>
        /// Array Layout:
        /// True: The array layout (take Mea2100 for example: the 6 WellArray and the 9 WellArray layout) is enabled and displayed
        /// False: The array layout (take Mea2100 for example: the 6 WellArray and the 9 WellArray layout) is disabled and never displayed. One member of MultiwellPanels is displayed.
        /// </summary>
        public bool IsArrayLayoutEnabled
        {
            get
            {
                return isArrayLayoutEnabled;
            }
            set
            {
                isArrayLayoutEnabled = value;

                // Applies to the panels present now; panels created later start enabled.
                foreach (var item in MultiwellPanels)
                {
                    item.IsEnabled = value;
                }

                OnChanged("IsArrayLayoutEnabled");
            }
        }

        /// <summary>
        /// Event is raised when the selected electrode Array changed
        /// </summary>
        public event Action<int> EvtSelectedElectrodeArrayChanged;
        /// <summary>
        /// Event is raised when channel button changed
        /// </summary>
        public event Action<ButtonChangedEventArgs> EvtChannelButtonChanged;



        /// <summary>
        /// Constructor
        /// NOTE: Parameterless constructor used by IntelliSense only.
        /// </summary>
        public MultiwellLayoutViewModel()
        {
            // Set through the fields so the placeholder grid built below is 1 by 1.
            rows = 1;
            columns = 1;
            CellSize = new Size(250, 250);
            MultiwellPanels = new ObservableCollection<MultiwellLayoutItem>();

            IsMultiwellLayoutEnabled = true;
            // Set through the field, so no panels are touched and no change is raised.
            isArrayLayoutEnabled = true;

            multiwellLayoutSettings = new MultiwellLayoutSettings();
            // Builds panels for a placeholder layout with all buttons selected, so the control has
            // content before a real layout is set.
            initDefaultState();
        }

        /// <summary>
        /// Second Constructor for the Classic UI,
        /// the Multiwell Layout settigns are passed from the Data Acquisition Settings
        /// </summary>
        /// <param name="multiwellLayoutSettingsFromDataAcquisitionSettings">Multiwell Layout Settings from the Classic UI</param>
        public MultiwellLayoutViewModel(MultiwellLayoutSettings multiwellLayoutSettingsFromDataAcquisitionSettings)
        {
            MultiwellPanels = new ObservableCollection<MultiwellLayoutItem>();

            IsMultiwellLayoutEnabled = true;
            isArrayLayoutEnabled = true;
            // Given settings are used as they are and no panels are built; only a null argument
            // falls back to default settings with all placeholder buttons selected.
            if (multiwellLayoutSettingsFromDataAcquisitionSettings == null)
            {
                multiwellLayoutSettings = new MultiwellLayoutSettings();
                initDefaultState();
            }
            else
                multiwellLayoutSettings = multiwellLayoutSettingsFromDataAcquisitionSettings;
        }


        /// <summary>
        /// Initialize the Multiwell control for not yet set Layout
        /// </summary>
        /// <param name="panelType"></param>
        public void InitNotSetLayout(ButtonPanelViewModel.EnButtonPanelType panelType)
        {
            // Rows and Columns keep their current values, so the placeholder grid takes that size.
            MeaLayout layout = MeaLayout.GetDummyLayout("Layout not set");
            multiwellLayoutSettings = new MultiwellLayoutSettings();
            this.buttonPanelType = panelType;
            multiwellLayoutSettings.InitButtonStates(layout, ButtonPanelItem.EnMeaButtonState.Selected);
            createButtonPanel(layout);
        }

        /// <summary>
        /// Initialize the Multiwell control for display layout view
        /// </summary>
        /// <param name="layout"></param>
        /// <param name="panelType"></param>
        public void InitializeLayoutForDisplayLayout(MeaLayout layout, ButtonPanelViewModel.EnButtonPanelType panelType)
        {
            this.meaLayout = layout;
            // Reapplies the states already held in the settings to the new layout; nothing is
            // reset to a default.
            multiwellLayoutSettings.SetButtonStates(meaLayout, multiwellLayoutSettings.MeaButtonStates);
            multiwellLayoutSettings.MeaID = meaLayout.MeaID;
            this.buttonPanelType = panelType;
            initializeLayoutGrids();
            // Builds a single panel for the selected array at position 0,0 instead of the whole
            // grid.
            createMultiwellPanels(meaLayout);
        }


        /// <summary>
        /// Initialize the whole multiwell control
        /// </summary>
        /// <param name="initButtonStates">
        /// A flag indicating if all channel buttons has to be initialized. 
        /// If not the button states are set from Layout settings
        /// </param>
        /// <param name="layout">The MEA layout information</param>
        /// <param name="layoutSettings">Multiwell Layout settings</param>
        /// <param name="panelType">Type of the button panel</param>
        /// <param name="defaultButtonState">Default State of Buttons</param>
        public void InitializeLayout(bool initButtonStates, MeaLayout layout, MultiwellLayoutSettings layoutSettings, ButtonPanelViewModel.EnButtonPanelType panelType, ButtonPanelItem.EnMeaButtonState defaultButtonState = ButtonPanelItem.EnMeaButtonState.Selected)
        {
            this.meaLayout = layout;
            this.multiwellLayoutSettings = layoutSettings;
            this.buttonPanelType = panelType;
            // Missing stored states force initialization with defaultButtonState, whatever
            // initButtonStates says.
            if (layoutSettings.MeaButtonStates == null || initButtonStates)
                multiwellLayoutSettings.InitButtonStates(meaLayout, defaultButtonState);
            else
                multiwellLayoutSettings.SetButtonStates(meaLayout, layoutSettings.MeaButtonStates);
            multiwellLayoutSettings.MeaID = meaLayout.MeaID;

            // Rows and Columns must be set before createButtonPanel, which loops over them.
            initializeLayoutGrids();
            createButtonPanel(meaLayout);
        }

        private void initializeLayoutGrids()
        {
            var arrayGridRows = meaLayout.GetNumberOfArrayGridRows();
            Rows = arrayGridRows;
            Columns = meaLayout.GetNumberOfArrayGridColumns();

            // Cells share a fixed 384 by 416 area: a grid of 2 rows and 3 columns gives cells 128
            // wide and 208 high.
            CellSize = new Size(384.0 / Columns, 416.0 / Rows);
        }

        /// <summary>
        /// Set all buttons to the specified state
        /// </summary>
        /// <param name="selected"></param>
        public void ResetButtonPanelStates(bool selected)
        {
            ButtonPanelItem.EnMeaButtonState state = selected ? ButtonPanelItem.EnMeaButtonState.Selected : ButtonPanelItem.EnMeaButtonState.Unselected;
            foreach (var buttonPanel in MultiwellPanels)
            {
                buttonPanel.ButtonPanelViewModel.SetAllButtonStates(state);
                // The panel view and the stored settings are updated together so they stay in
                // step.
                multiwellLayoutSettings.SetAllMeaButtonStates(buttonPanel.MultiwellIndex, state);
            }
        }


        /// <summary>
        /// Get the current MEA Layout
        /// </summary>
        /// <returns></returns>
        public MeaLayout GetMeaLayout()
        {
            return meaLayout;
        }

        public void SetSelectedArrayIndex(int index)
        {
            multiwellLayoutSettings.SelectedArrayIndex = index;
        }

        public int GetSelectedArrayIndex()
        {
            return multiwellLayoutSettings.SelectedArrayIndex;
        }

        public void SetButtonSelected(int arrayIndex, int hardwareID, ButtonPanelItem.EnMeaButtonState state)
        {
            // Hardware ID's has to be transformed...
            var electrode = GetMeaLayout().GetElectrodeFromHardwareID(hardwareID);
            // Only the panel with the matching index is updated on screen; the settings are
            // updated even if no panel matches.
            foreach (var panel in MultiwellPanels)
            {
                if (panel.MultiwellIndex == arrayIndex)
                    panel.ButtonPanelViewModel.SetButtonSelected(electrode, state);
            }
            multiwellLayoutSettings.SetMeaButtonState(arrayIndex, electrode.ID, state);
        }

        private void initDefaultState()
        {
            MeaLayout defaultLayout = MeaLayout.GetDummyLayout("Layout not set");
            multiwellLayoutSettings.InitButtonStates(defaultLayout, ButtonPanelItem.EnMeaButtonState.Selected);

            createButtonPanel(defaultLayout);

        }

        private void createMultiwellPanels(MeaLayout meaLayout)
        {
            MultiwellPanels.Clear();
            // The one panel built here takes the selected array index as its multiwell index.
            int arrayIdx = GetSelectedArrayIndex();
            addNewButtonPanelViewModelForAnArrayOfSameLayoutType(meaLayout, arrayIdx, 0, 0, string.Empty);
        }

        /// <summary>
        /// We create the button panel menues (panel container with buttons) for the multiwell grid.
        /// The multiwells are added in a grid by row and column
        /// We need a double loop here to display the multiwells in the correct array.
        /// </summary>
        private void createButtonPanel(MeaLayout meaLayout)
        {
            MultiwellPanels.Clear();
            // Cells are visited row by row; the layout supplies each cell's multiwell index and
            // array name.
            for (int row = 0; row < Rows; row++)
            {
                for (int col = 0; col < Columns; col++)
                {
                    int multiwellIndex;
                    var arrayName = "N/A";

                    if (meaLayout != null)
                    {
                        multiwellIndex = meaLayout.GetMultiWellIndexFromArrayRowCol(row, col);
                        arrayName = meaLayout.GetArrayNameFromArrayRowCol(row, col);
                    }
                    else
                        multiwellIndex = row * Columns + col;

                    addNewButtonPanelViewModelForAnArrayOfSameLayoutType(meaLayout, multiwellIndex, row, col, arrayName);

                }
            }
        }

        /// <summary>
        ///   Add new Child Multiwell Control  for a mea array with the same layout 
        /// </summary>
        /// <param name="meaLayout"></param>
        /// <param name="multiwellIndex"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="arrayName"></param>
        private void addNewButtonPanelViewModelForAnArrayOfSameLayoutType(MeaLayout meaLayout, int multiwellIndex, int row, int col, string arrayName)
        {
            // Index -1 marks a grid cell without a well; such cells, and W2100 multiwell layouts,
            // read settings at index 0.
            var settingsIndex = (multiwellIndex == -1 || meaLayout.IsW2100Multiwell) ? 0 : multiwellIndex;
            var settings = new ButtonPanelSettings(meaLayout, settingsIndex, meaLayout.IsSingleWellFromMultiWell);

            var isWell = multiwellIndex != -1;
            var isSelected = multiwellIndex == multiwellLayoutSettings.SelectedArrayIndex;

            // A single well taken from a multiwell MEA is always shown as display array 0, so its
            // button states are read from slot 0.
            if (settings.IsSingleWellFromMultiwell)
                settings.MultiwellArrayIndexInDisplayArray = 0;
            else
                settings.MultiwellArrayIndexInDisplayArray = multiwellIndex;

            settings.MultiwellArrayIndexForSingleArrayOfMultiwellMea = meaLayout.ArrayIndexOfSingleWellFromMultiWell;

            var multiWellDisplayItem = new MultiwellLayoutItem(row, col, multiwellIndex, arrayName, isWell, isSelected);
            multiWellDisplayItem.EvtMouseDownSelect += onEvtMouseDownSelect;
            multiWellDisplayItem.EvtButtonClick += onButtonClicked;

            var buttonStates = multiwellLayoutSettings.GetMeaButtonElectrodeIDStatesForArrayCatchException(settings.MultiwellArrayIndexInDisplayArray);

            // Arrays with no stored button states get no panel, so MultiwellPanels can hold fewer
            // items than Rows times Columns.
            if (buttonStates != null)
            {
                multiWellDisplayItem.ButtonPanelViewModel.Initialize(multiWellDisplayItem.ButtonPanelViewModel.CellSize,
                                                        settings,
                                                        buttonStates,
                                                        buttonPanelType,
                                                        false, false);

                MultiwellPanels.Add(multiWellDisplayItem);
            }
        }

        private void onButtonClicked(MultiwellButtonClickEventArgs arg)
        {
            // Panel electrode IDs are mapped back to hardware IDs before subscribers see them.
            var hardwareID = meaLayout.GetHardwareID(arg.MultiwellIndex, arg.ButtonPanelItem.ElectrodeID);
            var hardwareIDWithoutOffset = meaLayout.GetHardwareIDWithoutOffset(hardwareID);

            bool stateChangePossible = true;
            // Any subscriber can veto the change; with no subscriber it is accepted.
            if (EvtChannelButtonChanged != null)
            {
                var buttonChangedEventArgs = new ButtonChangedEventArgs(hardwareID, hardwareIDWithoutOffset, arg.ButtonPanelItem.SerialNumber, arg.ButtonPanelItem.ButtonState);
                EvtChannelButtonChanged(buttonChangedEventArgs);

                if (!buttonChangedEventArgs.StateChangeSucceeded)
                    stateChangePossible = false;
            }

            if (stateChangePossible)
            {
                var state = arg.ButtonPanelItem.ButtonState;
                // The settings are updated only when the change was accepted.
                multiwellLayoutSettings.SetMeaButtonState(arg.MultiwellIndex, arg.ButtonPanelItem.ElectrodeID, state);
                return;
            }

            // Passed back to MultiwellLayoutItem, which marks the button's click as failed.
            arg.ButtonClickSucceeded = false;
        }


        private void onEvtMouseDownSelect(int newSelection)
        {
            // Exactly the panels whose index matches newSelection become selected; all others are
            // cleared.
            foreach (var buttonPanel in MultiwellPanels)
            {
                if (buttonPanel.MultiwellIndex == newSelection)
                {
                    buttonPanel.Selected = true;
                    // The event fires only on a real change and before SelectedArrayIndex is
                    // updated, so handlers still read the old index from the settings.
                    if (multiwellLayoutSettings.SelectedArrayIndex != newSelection)
                    {
                        if (EvtSelectedElectrodeArrayChanged != null)
                        {
                            EvtSelectedElectrodeArrayChanged(newSelection);
                        }
                    }
                    multiwellLayoutSettings.SelectedArrayIndex = newSelection;
                }
                else
                    buttonPanel.Selected = false;
            }
        }
    }

}
