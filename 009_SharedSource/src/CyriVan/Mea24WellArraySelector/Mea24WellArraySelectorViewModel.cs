/*
 * Tracks which well array is selected and keeps the control's radio buttons in step with that
 * selection. A command receives the button's string parameter, parses it into the index, stores it
 * and raises EvtSelectedElectrodeArrayChanged with the new value. Setting SelectedArrayIndex also
 * checks every radio button in the control's ButtonArrayGrid whose Tag parses to that number. That
 * sync needs SetMea24WellArraySelector to have been called first; until then, only the field is
 * stored. The index raises no property-change notification.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfTools.MVVM;

namespace CyriVan.Mea24WellArraySelector
{
    public class Mea24WellArraySelectorViewModel : ViewModelBase
    {
        #region Commands

        public ICommand CmdButtonClick { get; set; }

        #endregion

        #region Selected Array Event

        public event Action<int> EvtSelectedElectrodeArrayChanged;

        protected virtual void OnEvtSelectedElectrodeArrayChanged(int arrayIndex)
        {
            EvtSelectedElectrodeArrayChanged?.Invoke(arrayIndex);
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until SetMea24WellArraySelector is called. While null, the SelectedArrayIndex
        /// setter only stores the value.
        /// </summary>
        private Mea24WellArraySelector mea24WellArraySelector;
        private int selectedArrayIndex;

        #endregion

        #region Public Properties

        public int SelectedArrayIndex
        {
            get
            {
                return selectedArrayIndex;
            }
            set
            {
                selectedArrayIndex = value;

                if (mea24WellArraySelector == null)
                {
                    return;
                }

                // Only direct children of the grid are scanned. Children that are not radio
                // buttons, and radio buttons without a Tag, are skipped.
                foreach (var child in mea24WellArraySelector.ButtonArrayGrid.Children)
                {
                    var radioButton = child as RadioButton;

                    if (radioButton == null)
                    {
                        continue;
                    }



                    if (radioButton.Tag == null)
                    {
                        continue;
                    }

                    int buttonNum;
                    // A tag that does not parse leaves buttonNum at 0, so such a button is checked
                    // when the value is 0.
                    int.TryParse(radioButton.Tag.ToString(), out buttonNum);

                    if (buttonNum != value)
                    {
                        continue;
                    }

                    // Nothing is unchecked here. Radio buttons sharing a group clear the others
                    // themselves.
                    radioButton.IsChecked = true;
                }
            }
        }

        #endregion

        #region Constructors

        public Mea24WellArraySelectorViewModel()
        {
            this.CmdButtonClick = new ActionCommand(this.OnCmdButtonClick, this.CanExecuteCmdButtonClick);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Storing the reference does not apply the current index; the buttons follow only the next
        /// assignment to SelectedArrayIndex.
        /// </summary>
        public void SetMea24WellArraySelector(Mea24WellArraySelector arraySelector)
        {
            mea24WellArraySelector = arraySelector;
        }

        #endregion

        #region Private Methods

        private bool CanExecuteCmdButtonClick(object o)
        {
            return true;
        }

        private void OnCmdButtonClick(object o)
        {
            // The parameter must be a string holding an integer. For example, "5" stores 5, checks
            // the button tagged 5 and raises the event with 5. A non-string parameter throws on
            // the cast, and null or non-numeric text throws from Parse.
            this.SelectedArrayIndex = Int32.Parse((string) o);
            this.OnEvtSelectedElectrodeArrayChanged(SelectedArrayIndex);
        }

        #endregion
    }
}
