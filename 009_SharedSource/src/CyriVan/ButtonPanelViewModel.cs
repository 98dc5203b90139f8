/*
 * Keeps a grid of ButtonPanelItem buttons that mirror the electrodes of an electrode layout and
 * forwards clicks on them to listeners. The constructor builds a plain 6 by 4 grid. Initialize
 * then stores the settings object, so that Rows, Columns and CellSize read and write through it,
 * rebuilds the grid from the settings' layout and copies each button's state from a dictionary.
 * Every item's EvtButtonClick is routed to PanelItem_EvtButtonClick. There, a Shift or Ctrl click
 * copies the clicked state to the rest of the row or column and raises EvtManyPanelButtonsClicked.
 * EvtPanelButtonClicked is then raised unless that click would leave no button selected while
 * deselecting all is forbidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Branelor.MeaConfigurations;
using WpfTools.MVVM;

namespace CyriVan
{
    public class ButtonPanelViewModel : ViewModelBase
    {
        #region Attributes

        /// <summary>
        /// Null until Initialize runs; while it is set, Rows, Columns, CellSize and
        /// MultiwellArrayIndexInDisplayArray read from it and write to it, and the rows, columns
        /// and cellSize fields only hold the last value written.
        /// </summary>
        private ButtonPanelSettings buttonPanelSettings;
        private int rows;
        private int columns;
        private Size cellSize;
        private bool isEnabled;

        /// <summary>
        /// When false, a click after which no item is in the Selected state is not passed on and is
        /// marked as not succeeded.
        /// </summary>
        private bool allowDeselectAll = false;

        #endregion Attributes

        #region Events

        public event Action<ButtonPanelItem> EvtPanelButtonClicked;

        /// <summary>
        /// Carries the row or column items changed by a Shift or Ctrl click, without the clicked
        /// item itself; the list can be empty.
        /// </summary>
        public event Action<List<ButtonPanelItem>> EvtManyPanelButtonsClicked;

        public event Action<ButtonPanelItem> EvtPanelButtonGotFocus;

        public void OnEvtPanelButtonGotFocus(ButtonPanelItem panelItem)
        {
            if (EvtPanelButtonGotFocus != null) EvtPanelButtonGotFocus(panelItem);
        }
        public void OnEvtPanelButtonClicked(ButtonPanelItem panelItem)
        {
            if (EvtPanelButtonClicked != null)
                EvtPanelButtonClicked(panelItem);
        }
        protected void OnEvtManyPanelButtonsClicked(List<ButtonPanelItem> obj)
        {
            if (EvtManyPanelButtonsClicked != null)
                EvtManyPanelButtonsClicked(obj);
        }

        #endregion Events

        #region Properties

        /// <summary>
        /// Read only by InitializeElMatrix to choose each item's behaviour, so changing it takes
        /// effect only when the grid is rebuilt; until it is set it is 0, which is
        /// ChannelSelection.
        /// </summary>
        public EnButtonPanelType ButtonPanelType { get; set; }
        public ObservableCollection<ButtonPanelItem> PanelItems { get; set; }

        /// <summary>
        /// The setter updates both the field and the settings and notifies bindings, but it does
        /// not rebuild PanelItems; the grid size changes only on the next InitializeElMatrix.
        /// </summary>
        public int Rows
        {
            get
            {
                if (buttonPanelSettings != null)
                {
                    return buttonPanelSettings.Rows;
                }
                else
                {
                    return rows;
                }
            }
            set
            {
                rows = value;
                if (buttonPanelSettings != null)
                {
                    buttonPanelSettings.Rows = value;
                }
                OnChanged("Rows");
            }
        }
        public int Columns
        {
            get
            {
                if (buttonPanelSettings != null)
                {
                    return buttonPanelSettings.Columns;
                }
                else
                {
                    return columns;
                }
            }
            set
            {
                columns = value;
                if (buttonPanelSettings != null)
                {
                    buttonPanelSettings.Columns = value;
                }
                OnChanged("Columns");
            }
        }
        public Size CellSize
        {
            get
            {
                if (buttonPanelSettings != null)
                {
                    return buttonPanelSettings.CellSize;
                }
                else
                {
                    return cellSize;
                }
            }
            set
            {
                cellSize = value;
                if (buttonPanelSettings != null)
                {
                    buttonPanelSettings.CellSize = value;
                }
                OnChanged("CellSize");
            }
        }

        /// <summary>
        /// Without settings the getter always returns 0 and the setter drops the value.
        /// </summary>
        public int MultiwellArrayIndexInDisplayArray
        {
            get
            {
                if (buttonPanelSettings != null)
                {
                    return buttonPanelSettings.MultiwellArrayIndexInDisplayArray;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                if (buttonPanelSettings != null)
                {
                    buttonPanelSettings.MultiwellArrayIndexInDisplayArray = value;
                }
            }
        }

        /// <summary>
        /// Only stores the flag and notifies bindings; nothing in this class reads it.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                OnChanged("IsEnabled");
            }
        }

        #endregion Properties

        #region Initialization functions

        /// <summary>
        /// Initialization of the button panel
        /// </summary>
        public ButtonPanelViewModel()
        {
            // With no settings, InitializeElMatrix numbers the 24 buttons 0 to 23 row by row, and
            // all of them fall in group 0 because r / 8 is 0 for rows 0 to 5.
            PanelItems = new ObservableCollection<ButtonPanelItem>();
            rows = 6;
            columns = 4;
            this.cellSize = new Size(26, 26);
            InitializeElMatrix();
        }

        /// <summary>
        /// settings must not be null, since the CellSize setter already writes to it.
        /// meaButtonStates must hold a key for the ID of every valid item, or the indexer throws
        /// KeyNotFoundException. States other than the three handled below leave the item as
        /// InitializeElMatrix built it.
        /// </summary>
        public void Initialize(Size size, ButtonPanelSettings settings, Dictionary<int, MeaButtonStateInfo> meaButtonStates,
            EnButtonPanelType buttonPanelType, bool useHardwareID, bool allowDeselectionOfAll)
        {
            allowDeselectAll = allowDeselectionOfAll;
            // Assigned before the property setters so that they write into the settings; Rows =
            // settings.Rows then only writes the same value back and raises the change
            // notification.
            this.buttonPanelSettings = settings;
            CellSize = size;
            ButtonPanelType = buttonPanelType;
            Rows = settings.Rows;
            Columns = settings.Columns;
            // Rebuilt only after the settings and ButtonPanelType are in place, because
            // InitializeElMatrix reads both of them.
            InitializeElMatrix();
            foreach (ButtonPanelItem buttonPanelItem in PanelItems)
            {
                int elID;
                // The dictionary is keyed either by hardware channel or by electrode ID, and the
                // caller's flag must match how the dictionary was filled.
                if (useHardwareID)
                {
                    elID = buttonPanelItem.HardwareID;
                }
                else
                {
                    elID = buttonPanelItem.ElectrodeID;
                }
                // Invalid items and items with ID -1 are skipped, so the dictionary needs no entry
                // for them.
                if (buttonPanelItem.Valid && elID != -1)
                {
                    if (meaButtonStates[elID].ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
                    {
                        buttonPanelItem.ButtonState = ButtonPanelItem.EnMeaButtonState.Selected;
                    }
                    else if (meaButtonStates[elID].ButtonState == ButtonPanelItem.EnMeaButtonState.Unselected)
                    {
                        buttonPanelItem.ButtonState = ButtonPanelItem.EnMeaButtonState.Unselected;
                    }
                    else if (meaButtonStates[elID].ButtonState == ButtonPanelItem.EnMeaButtonState.Disabled)
                    {
                        buttonPanelItem.ButtonState = ButtonPanelItem.EnMeaButtonState.Disabled;
                    }
                }
            }
        }

        /// <summary>
        /// Skips only items whose ElectrodeID is -1; unlike SetButtonSelected it does not check
        /// Valid.
        /// </summary>
        public void SetAllButtonStates(ButtonPanelItem.EnMeaButtonState state)
        {
            foreach (ButtonPanelItem buttonPanelItem in this.PanelItems)
            {
                if (buttonPanelItem.ElectrodeID != -1)
                {
                    buttonPanelItem.ButtonState = state;
                }
            }
        }

        /// <summary>
        /// Sets state of Button
        /// </summary>
        /// <param name="electrode">electrode linked with button</param>
        /// <param name="state">button state to be set</param>
        public void SetButtonSelected(MeaElectrode electrode, ButtonPanelItem.EnMeaButtonState state)
        {
            // Every valid item with a matching electrode ID is updated, so more than one button
            // can change.
            foreach (ButtonPanelItem item in this.PanelItems)
            {
                if (item.Valid && item.ElectrodeID == electrode.ID)
                {
                    item.ButtonState = state;
                }
            }
        }

        #endregion Initialization functions

        #region Panel button initialization function and callback

        /// <summary>
        /// Initializes the panel buttons
        /// </summary>
        private void InitializeElMatrix()
        {
            // Items are added row by row, so the item for (r, c) sits at index r * Columns + c in
            // PanelItems, which the grid panel relies on to place it.
            PanelItems.Clear();
            for (int r = 0; r < Rows; r++)
            {
                for (int c = 0; c < Columns; c++)
                {
                    ButtonPanelItem buttonPanelItem = new ButtonPanelItem();
                    // ElectrodeSelection has the same value as DisplayWithDragDrop and takes that
                    // case; the default leaves the item's behaviour as constructed.
                    switch (ButtonPanelType)
                    {
                        case EnButtonPanelType.ChannelSelection:
                            buttonPanelItem.ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.States;
                            buttonPanelItem.IsFocusable = false;
                            break;
                        case EnButtonPanelType.ChannelSelectionTripleStates:
                            buttonPanelItem.ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.TripleStates;
                            buttonPanelItem.IsFocusable = false;
                            break;
                        case EnButtonPanelType.DisplayOnly:
                            buttonPanelItem.ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.DisplayOnly;
                            buttonPanelItem.IsFocusable = false;
                            break;
                        case EnButtonPanelType.DisplayWithDragDrop:
                            buttonPanelItem.ButtonBehaviour = ButtonPanelTools.EnButtonBehaviour.SelectOnly;
                            buttonPanelItem.IsFocusable = true;
                            break;
                        default:
                            break;
                    }
                    // Without settings the ID follows the row-by-row order; for example, with 4
                    // columns, r = 2 and c = 3 give ID 11, named "11".
                    if (this.buttonPanelSettings == null)
                    {
                        buttonPanelItem.ElectrodeID = r * this.Columns + c;
                        buttonPanelItem.Name = buttonPanelItem.ElectrodeID.ToString();
                        buttonPanelItem.Group = r / 8;
                        buttonPanelItem.ButtonType = ButtonPanelTools.EnButtonType.Recording;
                    }
                    else
                    {
                        // ID of the electrode (0-63)
                        buttonPanelItem.ElectrodeID = this.buttonPanelSettings.Layout.GetElectrodeIDFromRowCol(r, c, this.MultiwellArrayIndexInDisplayArray);
                        // name of the electrode (according to electrode group or just electrode ID)
                        buttonPanelItem.Name = this.buttonPanelSettings.Layout.GetNameFromElectrodeId(buttonPanelItem.ElectrodeID, this.MultiwellArrayIndexInDisplayArray);
                        // electrode group (used in MEA60 and MEA120 in configurations with electrodes more than one cm apowart)
                        buttonPanelItem.Group = this.buttonPanelSettings.Layout.GetGroupFromRowCol(r, c, this.MultiwellArrayIndexInDisplayArray);
                        // Taken straight from the settings, which here always gives the same value
                        // as the MultiwellArrayIndexInDisplayArray getter.
                        buttonPanelItem.MultiwellArrayIndex = this.buttonPanelSettings.MultiwellArrayIndexInDisplayArray;
                        // Hardware ID, serial number, Row and Column are filled in only when both
                        // indices are valid; the else branch marks the item with hardware ID -1,
                        // which SelectRow and SelectColumn skip.
                        if (buttonPanelItem.ElectrodeID != -1 && buttonPanelItem.MultiwellArrayIndex != -1)
                        {
                            buttonPanelItem.HardwareID = this.buttonPanelSettings.Layout.GetHardwareID(buttonPanelItem.MultiwellArrayIndex, buttonPanelItem.ElectrodeID);
                            // serial number of the head-stage to which the electrode is connected
                            if (this.buttonPanelSettings.Layout.MultiWellInfo.MultiLinearLayoutInfo != null)
                            {
                                buttonPanelItem.SerialNumber = this.buttonPanelSettings.Layout.MultiWellInfo.MultiLinearLayoutInfo.GetSerialNumberForHwID(buttonPanelItem.HardwareID);
                            }
                            else
                            {
                                // Serial number priority: the linear layout lookup first, then the
                                // name of the array at MultiwellArrayIndex, which must be below
                                // ElectrodeArrayInfos.Count, and last the layout's own lookup by
                                // hardware ID.
                                if (this.buttonPanelSettings.Layout.MultiWellInfo.MultiwellArrayInfo != null && this.buttonPanelSettings.Layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos != null && this.buttonPanelSettings.Layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos.Count > 0)
                                {
                                    buttonPanelItem.SerialNumber = this.buttonPanelSettings.Layout.MultiWellInfo.MultiwellArrayInfo.ElectrodeArrayInfos[buttonPanelItem.MultiwellArrayIndex].ArrayName;
                                }
                                else
                                {
                                    buttonPanelItem.SerialNumber = this.buttonPanelSettings.Layout.GetSerialNumberForHWID(buttonPanelItem.HardwareID);
                                }
                            }
                            buttonPanelItem.Row = r;
                            buttonPanelItem.Column = c;
                        }
                        else
                        {
                            buttonPanelItem.HardwareID = -1;
                            buttonPanelItem.SerialNumber = string.Empty;
                        }
                        // A position with no electrode becomes Unknown; reference and stimulation
                        // electrodes always start out Unselected.
                        if (this.buttonPanelSettings.Layout.GetElectrodeFromRowCol(r, c, this.MultiwellArrayIndexInDisplayArray) != null)
                        {
                            MeaElectrode.EnElectrodeType elType = this.buttonPanelSettings.Layout.GetElectrodeFromRowCol(r, c, this.MultiwellArrayIndexInDisplayArray).ElectrodeType;
                            buttonPanelItem.ButtonType = ButtonPanelTools.ButtonTypeFromElectrodeType(elType);
                            if (buttonPanelItem.ButtonType == ButtonPanelTools.EnButtonType.Reference || buttonPanelItem.ButtonType == ButtonPanelTools.EnButtonType.Stimulation)
                            {
                                buttonPanelItem.ButtonState = ButtonPanelItem.EnMeaButtonState.Unselected;
                            }
                        }
                        else
                        {
                            buttonPanelItem.ButtonType = ButtonPanelTools.EnButtonType.Unknown;
                        }
                    }
                    // button is valid if its ID is valid
                    buttonPanelItem.Valid = (buttonPanelItem.ElectrodeID != -1 && buttonPanelItem.MultiwellArrayIndex != -1);
                    // The handler is attached to each new item, so clicks on any button reach
                    // PanelItem_EvtButtonClick.
                    buttonPanelItem.EvtButtonClick += new Action<ButtonClickEventArgs>(PanelItem_EvtButtonClick);
                    PanelItems.Add(buttonPanelItem);
                }
            }
        }

        /// <summary>
        /// Callback function to notify parent that the clicked button has changed its state.
        /// </summary>
        /// <param name="args">the click arguments of the clicked panel item</param>
        private void PanelItem_EvtButtonClick(ButtonClickEventArgs args)
        {
            // Shift and Ctrl can both apply, and the row is processed before the column.
            if (args.IsShiftKey)
            {
                SelectRow(args.PanelItem);
            }
            if (args.IsCtrlKey)
            {
                SelectColumn(args.PanelItem);
            }
            // Counted after the row and column changes, over the whole grid.
            int noOfSelected = PanelItems.Count(x => x.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected);
            // For example, with allowDeselectAll false, unselecting the only selected button gives
            // a count of 0. No event is raised, and the item is told that its click failed.
            if (allowDeselectAll || noOfSelected > 0)
            {
                OnEvtPanelButtonClicked(args.PanelItem);
            }
            else
            {
                args.PanelItem.ButtonClickSucceeded = false;
            }
        }

        /// <summary>
        /// Callback function to notify parent that the the whole column of <paramref name="item"/> has been chnaged its state.
        /// </summary>
        /// <param name="item">the clicked panel item</param>
        private void SelectColumn(ButtonPanelItem item)
        {
            List<ButtonPanelItem> itemsToSelect = new List<ButtonPanelItem>();

            foreach (ButtonPanelItem x in PanelItems)
            {
                // Takes the other items in the clicked column, compared by hardware ID, that have
                // a hardware channel and are not stimulation buttons; an item disabled after the
                // state copy is left out of the event list.
                if ((x.Column == item.Column) && (x.HardwareID != item.HardwareID) && (x.HardwareID != -1) && (x.ButtonType != ButtonPanelTools.EnButtonType.Stimulation))
                {
                    SelectSamllestOrBiggest(item, x);
                    if (x.ButtonState != ButtonPanelItem.EnMeaButtonState.Disabled)
                    {
                        itemsToSelect.Add(x);
                    }
                }
            }
            // Raised even when no item matched, with an empty list.
            OnEvtManyPanelButtonsClicked(itemsToSelect);
        }

        /// <summary>
        /// Callback function to notify parent that the the whole row of <paramref name="item"/> has been chnaged its state.
        /// </summary>
        /// <param name="item">the clicked panel item</param>
        private void SelectRow(ButtonPanelItem item)
        {
            List<ButtonPanelItem> itemsToSelect = new List<ButtonPanelItem>();

            foreach (ButtonPanelItem x in PanelItems)
            {
                // Same filter as SelectColumn, but applied to the clicked item's row.
                if ((x.Row == item.Row) && (x.HardwareID != item.HardwareID) && (x.HardwareID != -1) && (x.ButtonType != ButtonPanelTools.EnButtonType.Stimulation))
                {
                    SelectSamllestOrBiggest(item, x);
                    if (x.ButtonState != ButtonPanelItem.EnMeaButtonState.Disabled)
                    {
                        itemsToSelect.Add(x);
                    }
                }
            }
            OnEvtManyPanelButtonsClicked(itemsToSelect);
        }

        /// <summary>
        /// Copies the clicked item's state to x only when it is Selected or Unselected, and only if
        /// x is neither Disabled nor Undefined; any other clicked state changes nothing.
        /// </summary>
        private static void SelectSamllestOrBiggest(ButtonPanelItem item, ButtonPanelItem x)
        {
            if (item.ButtonState == ButtonPanelItem.EnMeaButtonState.Unselected)
            {
                if ((x.ButtonState != ButtonPanelItem.EnMeaButtonState.Disabled) && (x.ButtonState != ButtonPanelItem.EnMeaButtonState.Undefined)) x.ButtonState = ButtonPanelItem.EnMeaButtonState.Unselected;
            }
            else if (item.ButtonState == ButtonPanelItem.EnMeaButtonState.Selected)
            {
                if ((x.ButtonState != ButtonPanelItem.EnMeaButtonState.Disabled) && (x.ButtonState != ButtonPanelItem.EnMeaButtonState.Undefined)) x.ButtonState = ButtonPanelItem.EnMeaButtonState.Selected;
            }
        }
        #endregion

        /// <summary>
        /// Values are fixed, so ElectrodeSelection is another name for 1 and is indistinguishable
        /// from DisplayWithDragDrop.
        /// </summary>
        public enum EnButtonPanelType
        {
            ChannelSelection = 0,
            DisplayWithDragDrop = 1,
            DisplayOnly = 2,
            ChannelSelectionTripleStates = 3,
            /// <summary>the drag and drop panel, under the name LayoutButtonPanel asks for</summary>
            ElectrodeSelection = DisplayWithDragDrop,
        }
    }
}
