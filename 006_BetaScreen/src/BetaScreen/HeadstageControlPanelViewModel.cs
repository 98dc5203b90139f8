/*
 * View model for one headstage's control panel. It wraps a ControlHeadstage and, in its
 * constructor, subscribes to the experiment's state, time and marker events and to the settings'
 * mode and series changes. Each of these events is turned into property-change notifications, so
 * bound labels, visibility flags and brushes are read again. Four commands, built once in
 * InitCommands, forward to the ControlExperiment or raise EvtFocusClicked. While the experiment
 * runs in the ApplyCompound phase, it raises EvtApplyCompoundRequired with that cycle's logged
 * compound, and marker events pass on as EvtDefineMarkerRequired.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using CaldaNor;
using WpfTools.MVVM;

namespace BetaScreen
{
    /// <summary>
    /// Every change notification here goes through OnChanged from ViewModelBase. Derived read-only
    /// properties are refreshed by naming them explicitly wherever one of their inputs changes.
    /// </summary>
    public class HeadstageControlPanelViewModel : ViewModelBase
    {
        #region members

        /// <summary>
        /// The single source of all displayed state. The constructor dereferences it at once to
        /// subscribe, so it must be non-null and have its ControlExperiment and Settings in place.
        /// </summary>
        private ControlHeadstage   controlHeadstage;
        private bool               experimentHasFocus;
        private bool               isSingleExperiment;
        /// <summary>
        /// Backing delegates for the three public events. They are always invoked with ?. so having
        /// no subscriber is not an error.
        /// </summary>
        private Action<ClickEventArgs> cmdFocusClick;
        private Action<ApplyCompoundRequiredEventArgs> compoundRequired;
        private Action<PropertyMarker> evtDefineMarkerRequired;
        private ICommand      _cmdFocus;
        private ICommand      _cmdStartStopExperiment;
        private ICommand      _cmdNextPhase;
        private ICommand      _cmdSetMarker;

        #endregion members

        #region Constructors
        /// <summary>
        /// Carries the ID of the panel whose focus command was executed. The private setter makes
        /// it fixed after construction.
        /// </summary>
        public class ClickEventArgs : EventArgs
        {
            private int id;

            public int ID
            {
                get => id;
                private set => id = value;
            }

            public ClickEventArgs(int id)
            {
                ID = id;
            }
        }

        /// <summary>
        /// Handed to EvtApplyCompoundRequired subscribers. The properties have public setters, so a
        /// handler can replace any value on the instance it receives.
        /// </summary>
        public class ApplyCompoundRequiredEventArgs : EventArgs
        {
            private PropertyCompound compound;
            private InfoHeadstage    infoHeadstage;
            private bool             allowCompundEdit;

            public PropertyCompound Compound
            {
                get => compound;
                set => compound = value;
            }

            public InfoHeadstage InfoHeadstage
            {
                get => infoHeadstage;
                set => infoHeadstage = value;
            }

            public bool AllowCompoundEdit
            {
                get => allowCompundEdit;
                set => allowCompundEdit = value;
            }

            public ApplyCompoundRequiredEventArgs(PropertyCompound compound, InfoHeadstage infoHeadstage, bool allowEdit)
            {
                Compound        = compound;
                this.InfoHeadstage = infoHeadstage;
                AllowCompoundEdit  = allowEdit;
            }
        }

        /// <summary>
        /// Lock-free subscribe and unsubscribe. Each pass combines or removes against a snapshot,
        /// and CompareExchange stores the result only if the field still holds that snapshot. If
        /// another thread swapped the delegate in between, the call returns the newer value and the
        /// loop retries with it, so no concurrent subscription is lost.
        /// </summary>
        public event Action<ClickEventArgs> EvtFocusClicked
        {
            add
            {
                Action<ClickEventArgs> handler = cmdFocusClick;
                Action<ClickEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<ClickEventArgs> newHandler = (Action<ClickEventArgs>)Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref cmdFocusClick, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
            remove
            {
                Action<ClickEventArgs> handler = cmdFocusClick;
                Action<ClickEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<ClickEventArgs> newHandler = (Action<ClickEventArgs>)Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref cmdFocusClick, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Same compare-exchange retry pattern as EvtFocusClicked, applied to the compoundRequired
        /// field.
        /// </summary>
        public event Action<ApplyCompoundRequiredEventArgs> EvtApplyCompoundRequired
        {
            add
            {
                Action<ApplyCompoundRequiredEventArgs> handler = compoundRequired;
                Action<ApplyCompoundRequiredEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<ApplyCompoundRequiredEventArgs> newHandler = (Action<ApplyCompoundRequiredEventArgs>)Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref compoundRequired, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
            remove
            {
                Action<ApplyCompoundRequiredEventArgs> handler = compoundRequired;
                Action<ApplyCompoundRequiredEventArgs> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<ApplyCompoundRequiredEventArgs> newHandler = (Action<ApplyCompoundRequiredEventArgs>)Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref compoundRequired, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Same compare-exchange retry pattern, applied to the evtDefineMarkerRequired field.
        /// </summary>
        public event Action<PropertyMarker> EvtDefineMarkerRequired
        {
            add
            {
                Action<PropertyMarker> handler = evtDefineMarkerRequired;
                Action<PropertyMarker> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<PropertyMarker> newHandler = (Action<PropertyMarker>)Delegate.Combine(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref evtDefineMarkerRequired, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
            remove
            {
                Action<PropertyMarker> handler = evtDefineMarkerRequired;
                Action<PropertyMarker> currentHandler;
                do
                {
                    currentHandler = handler;
                    Action<PropertyMarker> newHandler = (Action<PropertyMarker>)Delegate.Remove(currentHandler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref evtDefineMarkerRequired, newHandler, currentHandler);
                } while (handler != currentHandler);
            }
        }

        /// <summary>
        /// Parameterless path: it builds its own ControlHeadstage from -1 and then runs the full
        /// constructor, including event wiring and command creation.
        /// </summary>
        public HeadstageControlPanelViewModel() : this(new ControlHeadstage(-1))
        { }

        /// <summary>
        /// The field is assigned before the subscriptions, and InitCommands comes last. That way
        /// any handler or CanExecute delegate that runs later finds controlHeadstage set.
        /// </summary>
        public HeadstageControlPanelViewModel(ControlHeadstage controlHeadstage)
        {
            this.controlHeadstage                =  controlHeadstage;
            controlHeadstage.ControlExperiment.EvtState    += ControlExperimentOnEvtState;
            controlHeadstage.ControlExperiment.EvtTime     += ControlExperimentOnEvtTime;
            controlHeadstage.ControlExperiment.EvtMarker   += ControlExperimentOnEvtMarker;
            controlHeadstage.Settings.ExperimentFlow.EvtModeChanged += ExperimentFlowOnEvtModeChanged;
            controlHeadstage.Settings.EvtSeriesChanged      += SettingsOnEvtSeriesChanged;
            InitCommands();
        }

        #endregion constructors

        #region members
        public int ID => controlHeadstage.ID;

        public ICommand CmdFocus
        {
            get => _cmdFocus;
            set => _cmdFocus = value;
        }

        public ICommand CmdStartStopExperiment
        {
            get => _cmdStartStopExperiment;
            set => _cmdStartStopExperiment = value;
        }

        public ICommand CmdNextPhase
        {
            get => _cmdNextPhase;
            set => _cmdNextPhase = value;
        }

        public ICommand CmdSetMarker
        {
            get => _cmdSetMarker;
            set => _cmdSetMarker = value;
        }
        /// <summary>
        /// Derived from IsSingleExperiment, whose setter raises the notification for this property
        /// as well.
        /// </summary>
        public bool IsLabelVisible => !IsSingleExperiment;

        public string MeasuringChamberLabel => controlHeadstage.HeadstageInfo.Label;

        /// <summary>
        /// An empty serial gives an empty string; otherwise it is wrapped in parentheses, e.g.
        /// serial 1234 becomes "(1234)".
        /// </summary>
        public string HeadstageSerial => controlHeadstage.HeadstageInfo.Serial.Equals("") || (controlHeadstage.HeadstageInfo.Serial.Length <= 0) ? "" : "(" + controlHeadstage.HeadstageInfo.Serial + ")";

        public int PredefinedCycleCount => controlHeadstage.Settings.PredefinedSeries.Count;

        public int CurrentCycleIndex => controlHeadstage.ControlExperiment.CurrentCycleIndex;

        public string CycleString => CycleLabel();

        public string TimeString => TimeLabel();

        public string CompoundDoseString => CompoundDoseLabel();

        /// <summary>
        /// Calls CompoundDoseLabel again on each read, so it is false exactly when there is no log
        /// entry for the current cycle index.
        /// </summary>
        public bool IsCompoundDoseLabelVisible => CompoundDoseString.Length > 0;

        public InfoPhase.enPhase CurrentPhase => controlHeadstage.ControlExperiment.CurrentPhase;

        /// <summary>
        /// Set from outside this class. It is the first gate in StartStopCanExecute, so start/stop
        /// is unavailable whenever it is false.
        /// </summary>
        private bool isDataAcquisitionRunning;
        public bool IsDataAcquisitionRunning
        {
            get => isDataAcquisitionRunning;
            set { isDataAcquisitionRunning = value; OnChanged(nameof(IsDataAcquisitionRunning)); }
        }

        private bool isExperimentRunning;
        /// <summary>
        /// Only ControlExperimentOnEvtState writes this here. It is true for every experiment state
        /// except NotRunning.
        /// </summary>
        public bool IsExperimentRunning
        {
            get => isExperimentRunning;
            set { isExperimentRunning= value; OnChanged(nameof(IsExperimentRunning)); }
        }

        public PropertyExperimentFlow.enExperimentMode ExperimentMode => controlHeadstage.Settings.ExperimentFlow.ExperimentMode;
        
        /// <summary>
        /// BorderColor and BackColor are computed from this flag, so the setter notifies them too.
        /// </summary>
        public bool ExperimentHasFocus
        {
            get => experimentHasFocus;
            set
            {
                experimentHasFocus = value;
                OnChanged(nameof(BorderColor));
                OnChanged(nameof(BackColor));
                OnChanged(nameof(ExperimentHasFocus));
            }
        }

        /// <summary>
        /// Besides the brushes, IsLabelVisible and FocusCanExecute depend on this flag.
        /// </summary>
        public bool IsSingleExperiment
        {
            get => isSingleExperiment;
            set
            {
                isSingleExperiment = value;
                OnChanged(nameof(BorderColor));
                OnChanged(nameof(BackColor));
                OnChanged(nameof(IsSingleExperiment));
                OnChanged(nameof(IsLabelVisible));
            }
        }

        /// <summary>
        /// The mode-based visibility flags below are all notified together in
        /// ExperimentFlowOnEvtModeChanged. Basic mode shows only the set-marker button, Manual
        /// shows the next-phase button, and every non-Basic mode shows the 3-phase model.
        /// </summary>
        public bool Is3PhaseModelVisible
        {
            get => controlHeadstage.Settings.ExperimentFlow.ExperimentMode != PropertyExperimentFlow.enExperimentMode.Basic;
        }
        public bool IsButtonSetMarkerVisible => controlHeadstage.Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic;

        public bool IsButtonNextPhaseVisible => controlHeadstage.Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Manual;

        /// <summary>
        /// Highlighted only when this panel has focus and is not the single experiment. Otherwise
        /// the default brush is returned, whose color is transparent.
        /// </summary>
        public SolidColorBrush BorderColor
        {
            get
            {
                if (!ExperimentHasFocus || IsSingleExperiment)
                    return new SolidColorBrush();
                return new SolidColorBrush(Color.FromArgb(255, 0, 110, 178));
            }
        }

        /// <summary>
        /// Same condition as BorderColor, with a lighter fill color for the focused panel.
        /// </summary>
        public SolidColorBrush BackColor
        {
            get
            {
                if (!ExperimentHasFocus || IsSingleExperiment)
                    return new SolidColorBrush();
                return new SolidColorBrush(Color.FromArgb(255, 204, 235, 255));
            }
        }
        #endregion 

        #region control functions

        /// <summary>
        /// Refreshes the state-dependent labels on each state event. The compound request is raised
        /// on every such event that arrives while running in the ApplyCompound phase, not only on
        /// entry into that phase.
        /// </summary>
        private void ControlExperimentOnEvtState(ControlExperiment.StateEventArgs e)
        {
            OnChanged(nameof(TimeString));
            OnChanged(nameof(CycleString));
            IsExperimentRunning = e.CurrentState != ControlExperiment.enExperimentState.NotRunning;
            OnChanged(nameof(CurrentPhase));
            OnChanged(nameof(CompoundDoseString));

            if (IsExperimentRunning && (e.CurrentPhase == InfoPhase.enPhase.ApplyCompound))
            {
                PropertyCompound currentTestSeries = new PropertyCompound();

                // TestSeries is keyed by cycle index. With no entry for this cycle, subscribers
                // get a freshly constructed PropertyCompound instead.
                if (controlHeadstage.ControlExperiment.Log.TestSeries.ContainsKey(e.CurrentCycleIndex))
                    currentTestSeries = controlHeadstage.ControlExperiment.Log.TestSeries[e.CurrentCycleIndex];

                // Basic mode runs predefined series, so the compound is passed as not editable
                // there; every other mode allows editing.
                bool allowEdit = controlHeadstage.Settings.ExperimentFlow.ExperimentMode != PropertyExperimentFlow.enExperimentMode.Basic;
                compoundRequired?.Invoke(new ApplyCompoundRequiredEventArgs(currentTestSeries, controlHeadstage.HeadstageInfo, allowEdit));
            }
        }

        /// <summary>
        /// Time ticks touch only TimeString, leaving the cycle and dose labels as they are.
        /// </summary>
        private void ControlExperimentOnEvtTime(ControlExperiment.TimeEventArgs e) => OnChanged(nameof(TimeString));

        private void ControlExperimentOnEvtMarker(ControlExperiment.MarkerEventArgs e) => evtDefineMarkerRequired?.Invoke(e.Marker);

        /// <summary>
        /// TimeString is included because TimeLabel chooses elapsed versus remaining time by mode,
        /// so the same phase can need a different value after a mode switch.
        /// </summary>
        private void ExperimentFlowOnEvtModeChanged()
        {
            OnChanged(nameof(ExperimentMode));
            OnChanged(nameof(Is3PhaseModelVisible));
            OnChanged(nameof(IsButtonSetMarkerVisible));
            OnChanged(nameof(IsButtonNextPhaseVisible));
            OnChanged(nameof(TimeString));
        }

        private void SettingsOnEvtSeriesChanged()
        {
            OnChanged(nameof(PredefinedCycleCount));
        }
        #endregion control functions

        #region command functions

        /// <summary>
        /// Each ActionCommand pairs an execute delegate with its CanExecute predicate below.
        /// </summary>
        private void InitCommands()
        {
            CmdFocus             = new ActionCommand(Focus, FocusCanExecute);
            CmdStartStopExperiment = new ActionCommand(StartStop, StartStopCanExecute);
            CmdNextPhase         = new ActionCommand(NextPhase, NextPhaseCanExecute);
            CmdSetMarker         = new ActionCommand(SetMarker, SetMarkerCanExecute);
            OnChanged(nameof(IsSingleExperiment));
        }

        /// <summary>
        /// Focus switching is disabled when this panel is the single experiment.
        /// </summary>
        private bool FocusCanExecute(object parameter) => !IsSingleExperiment;

        private void Focus(object parameter) => cmdFocusClick?.Invoke(new ClickEventArgs(ID));

        /// <summary>
        /// Requires acquisition to be running. In Basic mode there must also be at least one
        /// predefined series (0 series gives false, 3 gives true); other modes need nothing more.
        /// </summary>
        private bool StartStopCanExecute(object parameter)
        {
            if (!IsDataAcquisitionRunning)
                return false;
            if (controlHeadstage.Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic)
                return controlHeadstage.Settings.PredefinedSeries.Count > 0;
            return true;
        }

        private void StartStop(object parameter) => controlHeadstage.ControlExperiment.StartStopExperiment();

        /// <summary>
        /// Manual advance is offered only while running and only if the current phase has no fixed
        /// duration to end it on its own.
        /// </summary>
        private bool NextPhaseCanExecute(object parameter) => (controlHeadstage.ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Running) &&
                                                              !controlHeadstage.ControlExperiment.CurrentPhaseHasFixedDuration;

        private void NextPhase(object parameter) => controlHeadstage.ControlExperiment.ProceedToNextPhase();

        /// <summary>
        /// Markers can be set only while the experiment is in the Running state.
        /// </summary>
        private bool SetMarkerCanExecute(object parameter) => controlHeadstage.ControlExperiment.ExperimentState == ControlExperiment.enExperimentState.Running;

        private void SetMarker(object parameter) => controlHeadstage.ControlExperiment.InitMarker();

        #endregion command functions

        #region functions

        /// <summary>
        /// Basic mode shows position over total, e.g. index 2 of 5 gives "3/5" and index -1 gives
        /// "1/5". An index at or past the total, or a total of 0, gives "0". FixedDurations and
        /// Manual show just index+1, or "0" for a negative index. Any other mode, including Mixed,
        /// gives "0".
        /// </summary>
        private string CycleLabel()
        {
            string cycleIndexText = "";
            switch (controlHeadstage.Settings.ExperimentFlow.ExperimentMode)
            {
                case PropertyExperimentFlow.enExperimentMode.Basic:
                {
                    int predefinedCycleCount = PredefinedCycleCount;
                    if (predefinedCycleCount > 0 && CurrentCycleIndex < PredefinedCycleCount)
                    {
                        if (CurrentCycleIndex >= 0)
                            cycleIndexText += CurrentCycleIndex + 1;
                        else
                            cycleIndexText += "1";
                        cycleIndexText += "/" + PredefinedCycleCount;
                    }
                    else
                        cycleIndexText += "0";

                    break;
                }
                case PropertyExperimentFlow.enExperimentMode.FixedDurations:
                case PropertyExperimentFlow.enExperimentMode.Manual:
                {
                    if (CurrentCycleIndex >= 0)
                        cycleIndexText += CurrentCycleIndex + 1;
                    else
                        cycleIndexText += "0";
                    break;
                }
                default:
                    cycleIndexText += "0";
                    break;
            }

            return cycleIndexText;
        }

        /// <summary>
        /// Every result starts with the literal "Time: -". Idle appends another dash, giving "Time:
        /// --", and phases not listed leave "Time: -".
        /// </summary>
        private string TimeLabel()
        {
            string timeText = $@"Time: -";

            switch (controlHeadstage.ControlExperiment.CurrentPhase)
            {
                case InfoPhase.enPhase.Idle:
                    timeText += "-";
                    break;
                // Compound application always shows elapsed time, whatever the mode. For example,
                // 3725 seconds appends "01:02:05".
                case InfoPhase.enPhase.ApplyCompound:
                    timeText += TimeSpan.FromSeconds(controlHeadstage.ControlExperiment.CurrentPhasePassedTime).ToString(@"hh\:mm\:ss");
                    break;
                case InfoPhase.enPhase.WashIn:
                case InfoPhase.enPhase.Measurement:
                    // Manual and Basic count up from the phase start; Mixed and FixedDurations
                    // count down the remaining time. The hh specifier shows only the hours part of
                    // a day, so 25 hours shows as "01".
                    switch (controlHeadstage.Settings.ExperimentFlow.ExperimentMode)
                    {
                        case PropertyExperimentFlow.enExperimentMode.Manual:
                        case PropertyExperimentFlow.enExperimentMode.Basic:
                            TimeSpan passed = TimeSpan.FromSeconds(controlHeadstage.ControlExperiment.CurrentPhasePassedTime);
                            timeText += passed.ToString(@"hh\:mm\:ss");
                            break;
                        case PropertyExperimentFlow.enExperimentMode.Mixed:
                        case PropertyExperimentFlow.enExperimentMode.FixedDurations:
                            TimeSpan remaining = TimeSpan.FromSeconds(controlHeadstage.ControlExperiment.CurrentPhaseRemainingTime);
                            timeText += remaining.ToString(@"hh\:mm\:ss");
                            break;
                    }

                    break;
                default:
                    break;
            }

            return timeText;
        }

        /// <summary>
        /// With a log entry for the current cycle, a non-empty compound gives compound, "@", the
        /// formatted dose and "M". An empty compound gives the formatted dose alone. No entry gives
        /// "", which makes IsCompoundDoseLabelVisible false.
        /// </summary>
        private string CompoundDoseLabel()
        {
            string labelText = "";

            if (controlHeadstage.ControlExperiment.Log.TestSeries.ContainsKey(CurrentCycleIndex))
            {
                string compound = controlHeadstage.ControlExperiment.Log.TestSeries[CurrentCycleIndex].Compound;
                string dose = CaldaNor.Convert.Dose(controlHeadstage.ControlExperiment.Log.TestSeries[CurrentCycleIndex].Dose);
                if (compound.Length > 0)
                    labelText = compound + "@" + dose + "M";
                else
                    labelText = dose;
            }

            return labelText;
        }
        #endregion functions
    }
}
