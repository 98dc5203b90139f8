using System;
using System.Windows.Input;
using WpfTools.MVVM;

namespace CyriVan
{
    /// <summary>
    /// One electrode button of a button panel: which electrode it stands for and its state.
    /// </summary>
    public class ButtonPanelItem : ViewModelBase
    {
        /// <summary>
        /// State of an electrode button. The numbers are those of ChannelStateMap.EnChannelState
        /// (Unknown, Disabled, Selected, Unselected), so a channel state converts by a cast.
        /// </summary>
        public enum EnMeaButtonState
        {
            Undefined = 0,
            Disabled = 1,
            Selected = 2,
            Unselected = 3,

            /// <summary>Selected, under the name the offline spike detector (014) asks for.</summary>
            Yellow = Selected,
            /// <summary>Selected, under the name the offline filter (014) asks for.</summary>
            Set = Selected,
            /// <summary>Disabled, under the name the sweep explorer (005) sets.</summary>
            NotAvailable = Disabled,
        }

        private EnMeaButtonState buttonState;

        /// <summary>
        /// Raised when the user has clicked the button and its state has changed.
        /// </summary>
        public event Action<ButtonClickEventArgs> EvtButtonClick;

        /// <summary>ID of the electrode (from the layout file), -1 if the button stands for no electrode.</summary>
        public int ElectrodeID { get; set; }

        /// <summary>Hardware ID (channel) of the electrode, -1 if none.</summary>
        public int HardwareID { get; set; }

        /// <summary>Name of the electrode.</summary>
        public string Name { get; set; }

        /// <summary>Electrode group.</summary>
        public int Group { get; set; }

        /// <summary>Index of the electrode array in a multiwell MEA, -1 if none.</summary>
        public int MultiwellArrayIndex { get; set; }

        /// <summary>Serial number of the head-stage (or name of the array) the electrode is connected to.</summary>
        public string SerialNumber { get; set; }

        /// <summary>Row of the button in the panel.</summary>
        public int Row { get; set; }

        /// <summary>Column of the button in the panel.</summary>
        public int Column { get; set; }

        /// <summary>True if the button stands for an electrode.</summary>
        public bool Valid { get; set; }

        /// <summary>True if the button can take the keyboard focus.</summary>
        public bool IsFocusable { get; set; }

        /// <summary>How the button answers a click.</summary>
        public ButtonPanelTools.EnButtonBehaviour ButtonBehaviour { get; set; }

        /// <summary>Kind of electrode the button stands for.</summary>
        public ButtonPanelTools.EnButtonType ButtonType { get; set; }

        /// <summary>State of the button.</summary>
        public EnMeaButtonState ButtonState
        {
            get { return buttonState; }
            // Raises the change notice on every assignment, even when the value is the same.
            set
            {
                buttonState = value;
                OnChanged("ButtonState");
            }
        }

        /// <summary>
        /// Set to false by a receiver of <see cref="EvtButtonClick"/> that refuses the new state;
        /// the button then goes back to its former state.
        /// </summary>
        public bool ButtonClickSucceeded { get; set; }

        /// <summary>Command of the button in the view: a click, with the Shift and Ctrl keys as pressed.</summary>
        public ICommand CmdButtonClick { get; private set; }

        public ButtonPanelItem()
        {
            // The modifier keys are read when the command runs. CanExecute is always true; Click
            // decides whether anything happens.
            CmdButtonClick = new ActionCommand(x => Click((Keyboard.Modifiers & ModifierKeys.Shift) != 0, (Keyboard.Modifiers & ModifierKeys.Control) != 0), x => true);
        }

        /// <summary>
        /// Clicks the button: a selectable button toggles between Selected and Unselected (a select-only button
        /// becomes Selected) and raises <see cref="EvtButtonClick"/>; a disabled, undefined, invalid or
        /// display-only button does nothing.
        /// </summary>
        /// <param name="isShiftKey">Shift pressed: the whole row takes the new state</param>
        /// <param name="isCtrlKey">Ctrl pressed: the whole column takes the new state</param>
        public void Click(bool isShiftKey, bool isCtrlKey)
        {
            if (!Valid || ButtonBehaviour == ButtonPanelTools.EnButtonBehaviour.DisplayOnly
                || ButtonState == EnMeaButtonState.Disabled || ButtonState == EnMeaButtonState.Undefined)
            {
                return;
            }

            // Kept so that the button can go back to it if a receiver refuses the new state.
            EnMeaButtonState formerState = ButtonState;
            if (ButtonBehaviour == ButtonPanelTools.EnButtonBehaviour.SelectOnly)
            {
                ButtonState = EnMeaButtonState.Selected;
            }
            else
            {
                // Only Selected and Unselected get this far, so this toggles between the two.
                ButtonState = formerState == EnMeaButtonState.Selected ? EnMeaButtonState.Unselected : EnMeaButtonState.Selected;
            }

            // Reset before raising the event, so a refusal from an earlier click does not carry
            // over.
            ButtonClickSucceeded = true;
            if (EvtButtonClick != null)
            {
                // Raised after the state has changed, so receivers see the new state and can count
                // the selected buttons.
                EvtButtonClick(new ButtonClickEventArgs(this, isShiftKey, isCtrlKey));
            }
            if (!ButtonClickSucceeded)
            {
                // The rollback raises the change notice too, so the view shows the former state
                // again.
                ButtonState = formerState;
            }
        }
    }
}
