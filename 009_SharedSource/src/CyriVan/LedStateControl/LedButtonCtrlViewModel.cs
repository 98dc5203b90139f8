/*
 * View model for a clickable LED. It holds a state value and exposes one boolean per state for the
 * view. It also provides two colour brushes chosen by a blue-or-red flag. A command moves the
 * state through a cycle and then raises an event. Property names are passed to OnChanged whenever
 * the state changes. Only the two-argument constructor creates the command, so a view model built
 * with the parameterless constructor has no working click.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using WpfTools.MVVM;

namespace CyriVan.LedStateControl
{
    public class LedButtonCtrlViewModel : ViewModelBase
    {
        /// <summary>
        /// Invalid is 0, which is also the value of an unset ledState field.
        /// </summary>
        public enum EnLedState
        {
            Invalid = 0,
            Unknown = 1,
            On = 2,
            Off = 3,
            Blinking = 4,
        }

        #region Private Fields

        /// <summary>
        /// Set only by the two-argument constructor. When false, the on colour is red and the blink
        /// colour is magenta.
        /// </summary>
        bool isBlueLed;

        #endregion

        #region Public Properties

        public ICommand CmdButtonClick { get; set; }

        #endregion

        #region EvtLedButtonClick
        /// <summary>
        /// Raised after each click has updated LedState, always with EventArgs.Empty.
        /// </summary>
        public event Action<EventArgs> EvtLedButtonClick;

        protected virtual void OnEvtLedButtonClick()
        {
            EvtLedButtonClick?.Invoke(EventArgs.Empty);
        }
        #endregion

        #region Public Properties

        EnLedState ledState;

        /// <summary>
        /// The setter reports the five derived flags along with LedState, because all of them are
        /// computed from ledState.
        /// </summary>
        public EnLedState LedState
        {
            get { return ledState; }
            set { ledState = value;
                OnChanged("LedState");
                OnChanged("LedInvalid");
                OnChanged("LedUnknown");
                OnChanged("LedOff");
                OnChanged("LedOn");
                OnChanged("LedBlink");
            }
        }

        /// <summary>
        /// For any defined state, exactly one of the five flags is true.
        /// </summary>
        public bool LedInvalid
        {
            get
            {
                return this.ledState == EnLedState.Invalid;
            }
        }

        public bool LedUnknown
        {
            get
            {
                return this.ledState == EnLedState.Unknown;
            }
        }

        public bool LedOn
        {
            get
            {
                return this.ledState == EnLedState.On;
            }
        }

        public bool LedBlink
        {
            get
            {
                return this.ledState == EnLedState.Blinking;
            }
        }

        public bool LedOff
        {
            get
            {
                return this.ledState == EnLedState.Off;
            }
        }

        /// <summary>
        /// A new brush is created on every read. The blue on colour is RGB 0, 170, 255.
        /// </summary>
        public SolidColorBrush LedOnColor
        {
            get
            {
                if (isBlueLed)
                    return
                        new SolidColorBrush(Color.FromRgb(0, 170, 255));
                return
                    new SolidColorBrush(Colors.Red);
            }
        }

        public SolidColorBrush LedBlinkColor
        {
            get
            {
                if (isBlueLed)
                    return
                        new SolidColorBrush(Colors.Cyan);
                return
                    new SolidColorBrush(Colors.Magenta);
            }
        }
        #endregion

        #region Constructors

        public LedButtonCtrlViewModel()
        {
        }

        /// <summary>
        /// Assigns the fields directly rather than through the setter, so construction sends no
        /// notifications.
        /// </summary>
        public LedButtonCtrlViewModel(EnLedState state, bool isBlue)
        {
            this.ledState = state;
            this.isBlueLed = isBlue;
            this.CmdButtonClick = new ActionCommand(this.OnCmdButtonClick, this.CanExecuteCmdButtonClick);
        }

        /// <summary>
        /// Click cycle: Invalid, Unknown or Off go to Blinking, Blinking goes to On, and On goes to
        /// Off. Starting from Off, three clicks give Blinking, On, Off.
        /// </summary>
        private void OnCmdButtonClick(object o)
        {
            switch (LedState)
            {
                case EnLedState.Invalid:
                case EnLedState.Unknown:
                case EnLedState.Off:
                    LedState = EnLedState.Blinking;
                    break;
                case EnLedState.On:
                    LedState = EnLedState.Off;
                    break;
                case EnLedState.Blinking:
                    LedState = EnLedState.On;
                    break;
            }
            OnChanged("LedInvalid");
            OnChanged("LedUnknown");
            OnChanged("LedOff");
            OnChanged("LedOn");
            OnChanged("LedBlink");

            OnEvtLedButtonClick();
        }


        private bool CanExecuteCmdButtonClick(object o)
        {
            return true;
        }



        #endregion
    }
}
