/*
 * View model for one well of a multiwell layout. Its ButtonPanelViewModel's single and batch
 * clicks are re-raised as EvtButtonClick, stamped with this well's index, row and column; a
 * handler clearing ButtonClickSucceeded marks the panel item as failed. IsEnabled is mirrored onto
 * the panel, and mouse-down re-raises its int parameter.
 */
using System;
using System.Windows.Input;
using WpfTools.MVVM;

namespace CyriVan
{
    public class MultiwellLayoutItem : ViewModelBase
    {
        private bool selected;

        private bool isEnabled;

        public int Row { get; private set; }

        public int Col { get; private set; }

        public int Column { get; private set; }

        public bool Valid{ get; private set; }

        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                selected = value;
                OnChanged("Selected");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                isEnabled = value;
                // The panel view model must already be assigned, which is why both constructors
                // create it before setting IsEnabled.
                ButtonPanelViewModel.IsEnabled = value;
                OnChanged("IsEnabled");
            }
        }


        /// <summary>Get or set Layout title.</summary>
        public string Title { get; private set; }

        /// <summary>Get button panel vm</summary>
        public ButtonPanelViewModel ButtonPanelViewModel { get; set; }

        /// <summary>Get multiwell index</summary>
        public int MultiwellIndex { get; private set; }

        public event Action<MultiwellButtonClickEventArgs> EvtButtonClick;

        public event Action<int> EvtMouseDownSelect;


        /// <summary>Gets or sets Mouse down command</summary>
        public ICommand CmdMouseDown { get; set; }

        public MultiwellLayoutItem()
        {
            ButtonPanelViewModel = new ButtonPanelViewModel();
            ButtonPanelViewModel.EvtPanelButtonClicked += PanelButtonClicked;
            // A batch of clicks is forwarded item by item, so subscribers get one event, and one
            // success flag, per button.
            ButtonPanelViewModel.EvtManyPanelButtonsClicked += items => items.ForEach(PanelButtonClicked);
            CmdMouseDown = new ActionCommand(CmdMouseDownExecuted, CmdMouseDownCanExecuted);
            IsEnabled = true;
        }

        public MultiwellLayoutItem(int row, int col, int multiwellIndex, string title, bool valid, bool selected)
        {
            ButtonPanelViewModel = new ButtonPanelViewModel();
            ButtonPanelViewModel.EvtPanelButtonClicked += PanelButtonClicked;
            ButtonPanelViewModel.EvtManyPanelButtonsClicked += items => items.ForEach(PanelButtonClicked);
            CmdMouseDown = new ActionCommand(CmdMouseDownExecuted, CmdMouseDownCanExecuted);
            IsEnabled = true;
            Row = row;
            Col = col;
            Title = title;
            Valid = valid;
            Selected = selected;
            MultiwellIndex = multiwellIndex;
        }

        private bool CmdMouseDownCanExecuted(object p)
        {
            return true;
        }

        private void CmdMouseDownExecuted(object p)
        {
            // The command parameter must be a boxed int, or the cast throws; nothing is raised
            // when no one subscribes.
            EvtMouseDownSelect?.Invoke((int) p);
        }

        private void PanelButtonClicked(ButtonPanelItem buttonPanelItem)
        {
            if (EvtButtonClick != null)
            {
                // Example: the well at row 1, column 2 with index 5 yields arguments (5, 1, 2,
                // item), with ButtonClickSucceeded starting true.
                var args = new MultiwellButtonClickEventArgs(MultiwellIndex, Row, Col, buttonPanelItem);
                EvtButtonClick(args);
                // The flag is only ever cleared here, never set back to true, and is left
                // untouched when no handler is attached.
                if (!args.ButtonClickSucceeded)
                    buttonPanelItem.ButtonClickSucceeded = false;
            }
        }
    }
}
