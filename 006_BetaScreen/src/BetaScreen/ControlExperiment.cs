/*
 * Tracks one experiment run against a stream of acquisition timestamps in microseconds. It moves
 * the run through its states and through cycles of phases, and records cycles, phases, test
 * series, markers and total duration in an ExperimentLog. Callers on any thread request actions
 * through StartStopExperiment, ProceedToNextPhase and InitMarker, which mostly just set volatile
 * flags under LOCK. The acquisition side then calls UpdateProgress for each packet range, which
 * consumes those flags, switches phases, creates markers and raises the events. Timed phases
 * advance by themselves when their remaining seconds reach zero, and in Automatic mode the run
 * stops itself after the last predefined series has been measured.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetaScreen
{
    public class ControlExperiment
    {
        /// <summary>
        /// Snapshot of the run state and phase sent with EvtState; the phase-end, start and stop
        /// notifications pass the same value for CurrentPhase and PreviousPhase, so only the events
        /// raised after a step show a transition.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            private readonly int experimentID;
            private readonly enExperimentState currentState;

            private readonly int currentCycleIndex;
            private readonly InfoPhase.enPhase currentPhase;
            private readonly InfoPhase.enPhase previousPhase;

            /// <summary>
            /// The only settable member of this class; callers fill it with the absolute packet
            /// timestamp at which the state was reported.
            /// </summary>
            private long timestampInMicroSeconds;

            public int ExperimentID { get => experimentID; }
            public enExperimentState CurrentState { get => currentState; }

            public int CurrentCycleIndex { get => currentCycleIndex; }
            public InfoPhase.enPhase CurrentPhase { get => currentPhase; }
            public InfoPhase.enPhase PreviousPhase { get => previousPhase; }

            public long TimestampInMicroSeconds { get => timestampInMicroSeconds; set => timestampInMicroSeconds = value; }

            public StateEventArgs(int experimentID, enExperimentState currentState, int currentCycleIndex, InfoPhase.enPhase currentPhase, InfoPhase.enPhase previousPhase, long timestampInMicroSeconds)
            {
                this.experimentID = experimentID;
                this.currentState = currentState;

                this.currentPhase = currentPhase;
                this.previousPhase = previousPhase;
                this.currentCycleIndex = currentCycleIndex;
                this.TimestampInMicroSeconds = timestampInMicroSeconds;
            }
        }

        /// <summary>
        /// Both timestamps are absolute packet timestamps, rebuilt in GenerateEndOfPhaseEvents by
        /// adding the run start to the run-relative times kept in the cycle log.
        /// </summary>
        public class PhaseFinishedEventArgs
        {
            private readonly int experimentID;

            private readonly InfoPhase.enPhase phase;
            private readonly long timestampFromInMicroSeconds;
            private readonly long timestampToInMicroSeconds;

            public int ExperimentID { get => experimentID; }

            public InfoPhase.enPhase Phase { get => phase; }
            public long TimestampFromInMicroSeconds { get => timestampFromInMicroSeconds; }
            public long TimestampToInMicroSeconds { get => timestampToInMicroSeconds; }

            public PhaseFinishedEventArgs(int experimentID, InfoPhase.enPhase phase, long timestampFromInMicroSeconds, long timestampToInMicroSeconds)
            {
                this.experimentID = experimentID;

                this.phase = phase;
                this.timestampFromInMicroSeconds = timestampFromInMicroSeconds;
                this.timestampToInMicroSeconds = timestampToInMicroSeconds;
            }
        }

        /// <summary>
        /// Whole seconds; RemainingTimeInSeconds is -1 whenever the current phase has no timed
        /// remainder, as decided in PhaseRemainingSeconds.
        /// </summary>
        public class TimeEventArgs : EventArgs
        {
            private readonly int experimentID;

            private readonly int passedTimeInSeconds;
            private readonly int remainingTimeInSeconds;

            public int ExperimentID { get => experimentID; }

            public int PassedTimeInSeconds { get => passedTimeInSeconds; }
            public int RemainingTimeInSeconds { get => remainingTimeInSeconds; }

            public TimeEventArgs(int experimentID, int passedTimeInSeconds, int remainingTimeInSeconds)
            {
                this.experimentID = experimentID;

                this.passedTimeInSeconds = passedTimeInSeconds;
                this.remainingTimeInSeconds = remainingTimeInSeconds;
            }
        }

        public class MarkerEventArgs : EventArgs
        {
            private readonly int experimentID;
            private readonly PropertyMarker marker;

            public int ExperimentID { get => experimentID; }
            public PropertyMarker Marker { get => marker; }

            public MarkerEventArgs(int experimentID, PropertyMarker marker)
            {
                this.experimentID = experimentID;
                this.marker = marker;
            }
        }

        /// <summary>
        /// From and To are absolute packet timestamps bounding a region of interest computed in
        /// StopMarkerIfValid.
        /// </summary>
        public class RoiEventArgs : EventArgs
        {
            private readonly int experimentID;
            private readonly long from;
            private readonly long to;

            public int ExperimentID { get => experimentID; }
            public long From { get => from; }
            public long To { get => to; }

            public RoiEventArgs(int experimentID, long from, long to)
            {
                this.experimentID = experimentID;
                this.from = from;
                this.to = to;
            }
        }

        /// <summary>
        /// Started and NotRunning are aliases with the same values as Running and Idle, so a
        /// comparison with either name gives the same result.
        /// </summary>
        public enum enExperimentState { Idle, Starting, Running, Stopping, Started = Running, NotRunning = Idle /* older names */ };

        /// <summary>
        /// Holds the end timestamp of the last packet range given to UpdateProgress, not its start;
        /// elapsed phase time, logged phase ends and the run duration are measured up to this
        /// value.
        /// </summary>
        private long currentDataPacketFrom;
        /// <summary>
        /// Absolute timestamp of the first packet of the run; every time written to the log is
        /// stored relative to it.
        /// </summary>
        private long startDataPacketIndex;
        private long phaseStartDataPacketIndex;
        /// <summary>
        /// Last whole-second elapsed value sent with EvtTime, so that event fires once per change
        /// of the second rather than once per packet.
        /// </summary>
        private long passedTimeLastSent;

        /// <summary>
        /// These flags are set by commands from any thread and are consumed, then cleared, by the
        /// next UpdateProgress call, so a request takes effect only when the next packet range
        /// arrives.
        /// </summary>
        private volatile bool startExperiment;
        private volatile bool performFallbackStepToNextPhase;
        private volatile bool performMarkStep;

        public event Action<StateEventArgs> EvtState;
        public event Action<PhaseFinishedEventArgs> EvtPhaseFinished;
        public event Action<TimeEventArgs> EvtTime;
        public event Action<MarkerEventArgs> EvtMarker;
        public event Action<RoiEventArgs> EvtRoiFromMarker;

        private readonly int id;
        private readonly SettingsExperiment settings;

        /// <summary>
        /// Markers created by UpdateProgress that have not yet been confirmed or cancelled;
        /// StopPhaseMarkers deals with all of them at start and at stop.
        /// </summary>
        private readonly List<PropertyMarker> tsetPacketMarkers = new List<PropertyMarker>();

        private int currentCycleIndex;
        private InfoPhase.enPhase currentPhase;
        private enExperimentState experimentState;

        /// <summary>
        /// Guards the flags and phase state shared by the command methods and UpdateProgress;
        /// events raised while it is held run their handlers under the lock.
        /// </summary>
        private readonly object LOCK = new object();

        /// <summary>
        /// experimentState starts at its default value Idle, so the ResetExperiment call here
        /// applies the initial values, including cycle index -1.
        /// </summary>
        public ControlExperiment(int id, SettingsExperiment settings, InfoHeadstage headStageInfo)
        {
            this.id = id;
            this.settings = settings;
            this.log = new ExperimentLog(Settings, false, headStageInfo);

            ResetExperiment();
        }

        /// <summary>
        /// Returns false for every phase in Basic and Manual mode, so in those modes phases change
        /// only on request. In the other modes WashIn and Measurement are timed, and that also
        /// blocks manual stepping in ProceedToNextPhase.
        /// </summary>
        private bool PhaseHasFixedDuration(InfoPhase.enPhase phase)
        {
            if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic ||
                Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Manual)
                return false;

            switch (phase)
            {
                case InfoPhase.enPhase.Idle:
                    return false;
                case InfoPhase.enPhase.ApplyCompound:
                    return false;
                case InfoPhase.enPhase.WashIn:
                    return true;
                case InfoPhase.enPhase.Measurement:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Subtracts the whole elapsed seconds from the configured phase duration; for example a
        /// Measurement duration of 60 with 45 s passed gives 15. Any other phase, or Manual mode,
        /// gives -1. Basic mode still gets a value here, although PhaseHasFixedDuration treats no
        /// phase as timed there.
        /// </summary>
        private int PhaseRemainingSeconds()
        {
            switch (Settings.ExperimentFlow.ExperimentMode)
            {
                case PropertyExperimentFlow.enExperimentMode.Automatic:
                case PropertyExperimentFlow.enExperimentMode.FixedDurations:
                case PropertyExperimentFlow.enExperimentMode.Basic:

                    switch (CurrentPhase)
                    {
                        case InfoPhase.enPhase.WashIn:
                            return Settings.ExperimentFlow.PredefinedWashInDuration - CurrentPhasePassedTime;
                        case InfoPhase.enPhase.Measurement:
                            return Settings.ExperimentFlow.PredefinedMeasurementDuration - CurrentPhasePassedTime;
                    }
                    break;
            }
            return -1;
        }

        /// <summary>
        /// In this method the parameter currentDataPacketFrom hides the field of the same name.
        /// Bare uses mean the new packet start, while this.currentDataPacketFrom and the time
        /// properties still see the previous packet end until the field is updated further down.
        /// </summary>
        public void UpdateProgress(long currentDataPacketFrom, long currentDataPacketTo)
        {
            // Steuern des Experiment Status: 
            bool createStateEvent = false;
            PropertyMarker marker = null;
            bool withCyclesAndPhases = PropertyExperimentFlow.IsExperimentModeWithCyclesAndPhases(Settings.ExperimentFlow.ExperimentMode);
            InfoPhase.enPhase previousPhase;

            // State changes happen under the lock; the start and phase-end events are raised
            // inside it, while the phase-change, marker and time events are raised after it is
            // released.
            lock (this.LOCK)
            {
                previousPhase = this.currentPhase;

                // A pending start becomes real only here, so the run's time origin is the first
                // packet after the start request, not the moment of the request.
                if (startExperiment)
                {
                    startExperiment = false;

                    startDataPacketIndex = currentDataPacketFrom;

                    experimentState = enExperimentState.Running;
                    currentPhase = InfoPhase.enPhase.Idle;

                    // Cancels markers left over from earlier, with their handlers detached.
                    StopPhaseMarkers(false);

                    this.log.Reset();
                    this.log.DateTimeStart = DateTime.Now;

                    // Kommando kann von jedem Thread aus aufgerufen werden, weshalb die Trigger-Events ebenfalls in jedem Thread gerufen (und auch empfangen) werden können!
                    EvtState?.Invoke(new StateEventArgs(ID, experimentState, CurrentCycleIndex, currentPhase, previousPhase, currentDataPacketFrom));

                    // Forces an immediate step from Idle into the first phase on this same call;
                    // in Basic mode a first marker is also placed at the start packet.
                    performFallbackStepToNextPhase = true;

                    if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic)
                        performMarkStep = true;
                }

                // Remaining time is based on the previous packet end, so a timed phase switches on
                // the first packet at or after its duration; e.g. a WashIn of 30 with 30 whole
                // seconds passed gives 0 and triggers the step.
                if (PhaseHasFixedDuration(CurrentPhase))
                {
                    if (CurrentPhaseRemainingTime <= 0)
                    {
                        performFallbackStepToNextPhase = true;
                    }
                }

                // Prüfung auf Phasenwechsel: 
                if (performFallbackStepToNextPhase)
                {
                    // Closes the phase being left before currentPhase changes, because
                    // GenerateEndOfPhaseEvents reads the current phase and cycle.
                    GenerateEndOfPhaseEvents();
                    // Elapsed time of the new phase counts from the start of this packet range.
                    phaseStartDataPacketIndex = currentDataPacketFrom;

                    // Replace the current experiment phase (Idle, ApplyCompound, WashIn, Measurement) with the next phase
                    InfoPhase.enPhase nextPhase = InfoPhase.enPhase.Undefined;

                    if (withCyclesAndPhases)
                    {
                        switch (currentPhase)
                        {
                            // Leaving Idle or Measurement begins a new cycle that opens with
                            // ApplyCompound.
                            case InfoPhase.enPhase.Idle:
                            case InfoPhase.enPhase.Measurement:

                                nextPhase = InfoPhase.enPhase.ApplyCompound;

                                // Ablage der Anwendung:
                                if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Automatic)
                                {
                                    // Automatic mode takes the next series from the settings only
                                    // while one remains; e.g. with 3 series and cycle index 1 the
                                    // index becomes 2 and series 2 is copied into the log.
                                    if (Settings.PredefinedSeries.Count > currentCycleIndex + 1)
                                    {
                                        currentCycleIndex++;
                                        log.TestSeries.Add(currentCycleIndex, Settings.PredefinedSeries[currentCycleIndex].DeepCopy());           // Manuell ergänzen, um aus den Settings copy zu ziehen, da die copy um 4µSek zeitversetzt von laufenden threads ggf. geändert wird
                                    }
                                }
                                else
                                {
                                    // Every other mode opens a new cycle each time and seeds its
                                    // compound and dose from the last logged entry, so an
                                    // unchanged setup carries over.
                                    currentCycleIndex++;

                                    PropertyCompound test = new PropertyCompound();
                                    test.Index = currentCycleIndex;
                                    if (log.TestSeries.Count > 0)
                                    {
                                        test.Compound = log.TestSeries.Values.Last().Compound;
                                        test.Dose = log.TestSeries.Values.Last().Dose;
                                    }

                                    log.TestSeries.Add(currentCycleIndex, test);  // Empty PropertyCompound, wird durch den VM mit Benutzereingabe gefüllt
                                }

                                log.ExperimentCycles.Add(currentCycleIndex, new InfoCycle(currentCycleIndex));
                                break;
                            case InfoPhase.enPhase.ApplyCompound:
                                // WashIn is skipped when its configured duration is zero or less,
                                // except in Manual mode, where it is always entered.
                                if (Settings.ExperimentFlow.PredefinedWashInDuration > 0 || Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Manual)
                                    nextPhase = InfoPhase.enPhase.WashIn;
                                else
                                    nextPhase = InfoPhase.enPhase.Measurement;
                                break;
                            case InfoPhase.enPhase.WashIn:
                                nextPhase = InfoPhase.enPhase.Measurement;
                                break;
                        }

                        // The phase start is logged relative to the run start; e.g. a packet at
                        // 12,000,000 with a start of 2,000,000 logs 10,000,000.
                        if (nextPhase != InfoPhase.enPhase.Undefined && nextPhase != InfoPhase.enPhase.Idle)
                        {
                            // Logging:
                            log.ExperimentCycles[currentCycleIndex].StartPhase(nextPhase, currentDataPacketFrom - startDataPacketIndex);
                        }
                    }
                    else
                    {
                        // Without cycles and phases only Basic mode moves on, entering Measurement
                        // and counting up the cycle index on each step; other modes keep the
                        // current phase.
                        if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic)
                        {
                            nextPhase = InfoPhase.enPhase.Measurement;
                            currentCycleIndex++;
                        }
                    }

                    // Umsetzen des nächsten Wechsels:
                    if (nextPhase != InfoPhase.enPhase.Undefined && nextPhase != InfoPhase.enPhase.Idle)
                    {
                        // Undefined means no transition was chosen, so the phase stays, but the
                        // step request is still consumed and a state event is still sent.
                        currentPhase = nextPhase;
                    }

                    performFallbackStepToNextPhase = false;
                    createStateEvent = true;
                }

                // Prüfung auf neuen Marker:
                if (performMarkStep)
                {
                    // The index is one above the highest existing index, or 0 for an empty log;
                    // the time is stored both as the absolute packet start and relative to the run
                    // start.
                    marker = new PropertyMarker(this.log.Markers.Count == 0 ? 0 : this.log.Markers.Values.Max(m => m.Index) + 1, ID, currentDataPacketFrom, currentDataPacketFrom - startDataPacketIndex);
                    marker.EvtConfirmed += OnMarkerConfirmed;
                    marker.EvtCancelled += OnMarkerCancelled;

                    // Only a marker later than the last logged one enters the log; an earlier or
                    // equal one is still announced and kept pending but is not logged.
                    if (this.log.Markers.Count == 0 || this.log.Markers.Values.Last().TimeStampDacq < marker.TimeStampDacq)
                        this.log.Markers.Add(marker.Index, marker);

                    performMarkStep = false;
                }
            }

            // Uses previousPhase, captured on entry, so listeners see the transition made during
            // this call.
            if (createStateEvent)
                EvtState?.Invoke(new StateEventArgs(ID, experimentState, CurrentCycleIndex, currentPhase, previousPhase, currentDataPacketFrom));

            // Marker setzen:
            if (marker != null)
            {
                tsetPacketMarkers.Add(marker);
                EvtMarker?.Invoke(new MarkerEventArgs(ID, marker));
            }

            // Zeitlich verfließende Benachrichtigungen schicken:
            this.currentDataPacketFrom = currentDataPacketTo;
            // The field was just set to the packet end, so the elapsed time compared here already
            // includes this packet.
            if (passedTimeLastSent != CurrentPhasePassedTime)
            {
                passedTimeLastSent = CurrentPhasePassedTime;
                EvtTime?.Invoke(new TimeEventArgs(ID, CurrentPhasePassedTime, CurrentPhaseRemainingTime));
            }

            // Im Automatikmodus das Experiment selbstständig enden lassen:
            if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Automatic)
            {
                // Automatic runs end when the Measurement of the last series runs out; e.g. with 3
                // series the stop happens at cycle index 2. StartStopExperiment takes the lock
                // itself, since it is released at this point.
                if (currentPhase == InfoPhase.enPhase.Measurement)
                {
                    if (PhaseHasFixedDuration(CurrentPhase)) // Zeitlich begrenzte Phase
                    {
                        if (CurrentPhaseRemainingTime <= 0)
                        {
                            if (Settings.PredefinedSeries.Count == currentCycleIndex + 1)
                            {
                                StartStopExperiment();
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Does nothing before the first cycle exists. The phase end is logged at the previous
        /// packet end relative to the run start and then turned back into absolute times; e.g. a
        /// phase logged from 5,000,000 with a start of 1,000,000 is reported from 6,000,000.
        /// </summary>
        private void GenerateEndOfPhaseEvents()
        {
            if (log.ExperimentCycles.ContainsKey(currentCycleIndex))
            {
                log.ExperimentCycles[currentCycleIndex].FinishPhase(currentPhase, currentDataPacketFrom - startDataPacketIndex);
                if (log.ExperimentCycles[currentCycleIndex].Phases.ContainsKey(currentPhase))
                {
                    long from = log.ExperimentCycles[currentCycleIndex].Phases[currentPhase].TimestampFrom + startDataPacketIndex;
                    long to = log.ExperimentCycles[currentCycleIndex].Phases[currentPhase].TimestampTo + startDataPacketIndex;
                    EvtPhaseFinished?.Invoke(new PhaseFinishedEventArgs(ID, currentPhase, from, to));
                }
                EvtState?.Invoke(new StateEventArgs(ID, experimentState, CurrentCycleIndex, currentPhase, currentPhase, currentDataPacketFrom));
            }
        }

        /// <summary>
        /// Resets only in Idle, so a call during a run leaves the timing untouched; the stop path
        /// sets Idle first and then calls this.
        /// </summary>
        private void ResetExperiment()
        {
            if (experimentState == enExperimentState.Idle)
            {
                CurrentCycleIndex = -1;
                CurrentPhase = InfoPhase.enPhase.Idle;

                currentDataPacketFrom = 0;
                startDataPacketIndex = 0;
                phaseStartDataPacketIndex = 0;
                passedTimeLastSent = 0;
            }
        }

        /// <summary>
        /// Toggles the run: Idle requests a start that UpdateProgress completes on the next packet,
        /// Running stops at once, and Starting or Stopping makes the call do nothing.
        /// </summary>
        public void StartStopExperiment()
        {
            lock (this.LOCK)
            {
                if (ExperimentState == enExperimentState.Idle)
                {
                    startExperiment = true;
                    ExperimentState = enExperimentState.Starting;
                    EvtState?.Invoke(new StateEventArgs(ID, ExperimentState, CurrentCycleIndex, CurrentPhase, CurrentPhase, currentDataPacketFrom));
                    return;
                }
                else if (ExperimentState == enExperimentState.Running)
                {
                    InfoPhase.enPhase previousPhase = CurrentPhase;
                    // Captured before ResetExperiment zeroes the field, so the final events still
                    // carry the stop time.
                    long currentTime = currentDataPacketFrom;

                    // Confirms pending markers with their handlers detached, so no ROI is produced
                    // for them here; Basic mode then gets one closing ROI instead.
                    StopPhaseMarkers(true);

                    if (Settings.ExperimentFlow.ExperimentMode == PropertyExperimentFlow.enExperimentMode.Basic)
                        StopMarkerIfValid(null, true);

                    // Phasen Ende abschließen:
                    GenerateEndOfPhaseEvents();

                    // Gesamte Versuchsdauer hinterlegen:
                    log.Duration = TimeSpan.FromSeconds((currentDataPacketFrom - startDataPacketIndex) * 1e-6);

                    // The duration stored above is the span up to the last packet end; e.g.
                    // 90,000,000 µs after the start gives 90 s. Stopping is seen only by handlers
                    // of the next event, because the state turns Idle right after.
                    ExperimentState = enExperimentState.Stopping;
                    this.EvtState?.Invoke(new StateEventArgs(ID, ExperimentState, CurrentCycleIndex, CurrentPhase, CurrentPhase, currentTime));

                    ExperimentState = enExperimentState.Idle;
                    ResetExperiment();

                    EvtState?.Invoke(new StateEventArgs(ID, ExperimentState, CurrentCycleIndex, CurrentPhase, previousPhase, currentTime));
                    // After the reset, elapsed time is 0 and the phase is Idle, so the remaining
                    // time is reported as -1.
                    EvtTime?.Invoke(new TimeEventArgs(ID, CurrentPhasePassedTime, CurrentPhaseRemainingTime));
                }
            }
        }

        /// <summary>
        /// Refused while in a timed phase; otherwise the step happens on the next UpdateProgress
        /// call.
        /// </summary>
        public void ProceedToNextPhase()
        {
            lock (this.LOCK)
            {
                if ((PhaseHasFixedDuration(CurrentPhase)))
                    return;

                performFallbackStepToNextPhase = true;
            }
        }

        /// <summary>
        /// The marker is created at the start of the next packet range, not at the time of this
        /// call.
        /// </summary>
        public void InitMarker()
        {
            lock (this.LOCK)
            {
                performMarkStep = true;
            }
        }

        /// <summary>
        /// Detaching both handlers first means a marker is handled only once.
        /// </summary>
        private void OnMarkerConfirmed(PropertyMarker e)
        {
            e.EvtConfirmed -= OnMarkerConfirmed;
            e.EvtCancelled -= OnMarkerCancelled;

            tsetPacketMarkers.Remove(e);
            StopMarkerIfValid(e, false);
        }

        /// <summary>
        /// Markers at or before the run start give no ROI. With exactly one logged marker, the ROI
        /// ends at the marker and reaches back DefaultRoiSize, clipped at the run start: start
        /// 1,000,000, marker 4,000,000 and size 2,000,000 give 2,000,000 to 4,000,000.
        /// DefaultRoiSize is subtracted directly from packet timestamps.
        /// </summary>
        private void StopMarkerIfValid(PropertyMarker result, bool stopExperiment)
        {
            if (result != null && result.TimeStampDacq <= startDataPacketIndex)
                return;

            if (result != null && !stopExperiment)
            {
                if (log.Markers.Count == 1)
                {
                    long roiMin = Math.Max(startDataPacketIndex, result.TimeStampDacq - Settings.Analysis.Statistics.DefaultRoiSize);
                    long roiMax = result.TimeStampDacq;
                    EvtRoiFromMarker?.Invoke(new RoiEventArgs(ID, roiMin, roiMax));

                    return;
                }
                else if (log.Markers.Count > 1)
                {
                    // With several markers, the lower clip is the nearest earlier marker instead;
                    // if none is earlier, long.MinValue lets the ROI reach back the full size.
                    long previousMarkerTimestamp = long.MinValue;
                    foreach (PropertyMarker marker in log.Markers.Values)
                    {
                        if (marker.TimeStampDacq > previousMarkerTimestamp && marker.TimeStampDacq < result.TimeStampDacq)
                            previousMarkerTimestamp = marker.TimeStampDacq;
                    }

                    long roiMin = Math.Max(previousMarkerTimestamp, result.TimeStampDacq - Settings.Analysis.Statistics.DefaultRoiSize);
                    long roiMax = result.TimeStampDacq;
                    EvtRoiFromMarker?.Invoke(new RoiEventArgs(ID, roiMin, roiMax));
                    return;
                }
            }
            else if (stopExperiment)
            {
                // On stop, the ROI ends at the last packet end and is clipped at the latest
                // marker, or at the run start when there are no markers.
                long tsp = startDataPacketIndex;
                foreach (PropertyMarker marker in log.Markers.Values)
                {
                    if (marker.TimeStampDacq > tsp)
                        tsp = marker.TimeStampDacq;
                }

                long roiMin = Math.Max(tsp, currentDataPacketFrom - Settings.Analysis.Statistics.DefaultRoiSize);
                long roiMax = currentDataPacketFrom;
                EvtRoiFromMarker?.Invoke(new RoiEventArgs(ID, roiMin, roiMax));
            }
        }

        /// <summary>
        /// Removes the marker from both the pending list and the log, so a cancelled marker leaves
        /// no entry behind.
        /// </summary>
        private void OnMarkerCancelled(PropertyMarker e)
        {
            e.EvtConfirmed -= OnMarkerConfirmed;
            e.EvtCancelled -= OnMarkerCancelled;

            bool success = tsetPacketMarkers.Remove(e);
            if (this.log.Markers.ContainsKey(e.Index))
                this.log.Markers.Remove(e.Index);
        }

        /// <summary>
        /// Handlers are detached before Confirm or Cancel, so OnMarkerConfirmed and
        /// OnMarkerCancelled do not run and remove items from the list while it is enumerated; the
        /// list is cleared afterwards instead.
        /// </summary>
        private void StopPhaseMarkers(bool confirmLastMarker)
        {
            foreach (PropertyMarker m in tsetPacketMarkers)
            {
                m.EvtConfirmed -= OnMarkerConfirmed;
                m.EvtCancelled -= OnMarkerCancelled;

                if (confirmLastMarker)
                {
                    m.Confirm();
                }
                else
                {
                    m.Cancel();
                }
            }

            tsetPacketMarkers.Clear();
        }

        #region PROPERTIES

        public int ID => id;
        public SettingsExperiment Settings => settings;

        /// <summary>
        /// Gets the current cycle index.
        /// </summary>
        /// <remarks>Will be -1 from initialization to the start of the first experiment.</remarks>
        /// <returns>Current cycle index.</returns>
        public int CurrentCycleIndex
        {
            get => currentCycleIndex;
            private set => currentCycleIndex = value;
        }

        public InfoPhase.enPhase CurrentPhase
        {
            get => currentPhase;
            private set => currentPhase = value;
        }

        /// <summary>
        /// Truncates to whole seconds: 2,999,999 µs since the phase start gives 2.
        /// </summary>
        public int CurrentPhasePassedTime
        {
            get
            {
                return (int)((this.currentDataPacketFrom - phaseStartDataPacketIndex) * 1e-6);
            }
        }

        /// <summary>
        /// Returns -1 when the current phase or mode has no timed remainder.
        /// </summary>
        public int CurrentPhaseRemainingTime
        {
            get
            {
                return PhaseRemainingSeconds();
            }
        }

        public bool CurrentPhaseHasFixedDuration
        {
            get
            {
                return PhaseHasFixedDuration(CurrentPhase);
            }
        }

        public enExperimentState ExperimentState
        {
            get => experimentState;
            private set => experimentState = value;
        }

        public ExperimentLog Log => log;
        /// <summary>
        /// Readonly, so the same log object serves every run of this instance; a new start resets
        /// it rather than replacing it.
        /// </summary>
        private readonly ExperimentLog log;
        #endregion PROPERTIES
    }
}
