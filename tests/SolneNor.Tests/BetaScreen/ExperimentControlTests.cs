/*
 * ControlExperiment is driven by handing UpdateProgress one packet interval after another, from
 * zero upward in steps of Signals.PacketDuration, and by calling ProceedToNextPhase or InitMarker
 * where a user would act. Its EvtState, EvtPhaseFinished and EvtMarker events are gathered into
 * lists, and those lists are compared with the expected sequences. Phase durations in the settings
 * are in seconds, while timestamps are in microseconds: a wash-in of 2 runs from 1000000 to
 * 3000000. The last test checks that EventDefinitions can split an event ID back into its
 * headstage and event type.
 */
using System.Collections.Generic;
using System.Linq;
using global::BetaScreen;
using Xunit;

namespace SolneNor.Tests.BetaScreen
{
    /// <summary>
    /// Job 4: a screening experiment with a predefined series runs through its cycles as data packets advance:
    /// Idle -> ApplyCompound (until the user goes on) -> WashIn (fixed) -> Measurement (fixed) -> next cycle,
    /// and stops by itself after the last measurement. The state changes it raises are what
    /// BetaScreenInstrumentBase.HandleConnectedMEAExperimentState turns into experiment events on its out-port,
    /// with the event IDs of EventDefinitions.
    /// </summary>
    public class ExperimentControlTests
    {
        [Fact]
        public void APredefinedSeriesRunsThroughItsCyclesAndPhasesAndStopsByItself()
        {
            // The 2 given here is the experiment ID, and it comes back as the first item of every
            // finished-phase tuple.
            var settings = new SettingsExperiment(2);
            settings.ExperimentFlow.ExperimentMode = PropertyExperimentFlow.enExperimentMode.Predefined;
            settings.ExperimentFlow.PredefinedWashInDuration = 2;
            settings.ExperimentFlow.PredefinedMeasurementDuration = 3;
            // These are two cycles, with index 0 at dose 0 and index 1 at dose 1000. The one
            // compound name is given to both entries, as the log's test series shows below.
            settings.SetPredefinedSeries(new Dictionary<int, long> { { 0, 0 }, { 1, 1000 } }, "Glucose");
            var control = new ControlExperiment(2, settings, new InfoHeadstage());
            var transitions = new List<(InfoPhase.enPhase, InfoPhase.enPhase)>();
            var finished = new List<(int, InfoPhase.enPhase, long, long)>();
            // Only state events that change the phase are kept, so the expected list holds phase
            // changes alone.
            control.EvtState += e => { if (e.PreviousPhase != e.CurrentPhase) transitions.Add((e.PreviousPhase, e.CurrentPhase)); };
            control.EvtPhaseFinished += e => finished.Add((e.ExperimentID, e.Phase, e.TimestampFromInMicroSeconds, e.TimestampToInMicroSeconds));

            // StartStopExperiment only moves the control to Starting; the change from Idle to
            // ApplyCompound is seen once packets arrive.
            control.StartStopExperiment();
            Assert.Equal(ControlExperiment.enExperimentState.Starting, control.ExperimentState);
            // The loop runs to 20 s, well past the 12 s the series needs, so the end state shows
            // the experiment stayed stopped.
            for (long from = 0; from < 20000000; from += Signals.PacketDuration)
            {
                control.UpdateProgress(from, from + Signals.PacketDuration);
                // CurrentPhasePassedTime is compared in seconds. Proceeding once it reaches 1 ends
                // each apply phase at 1 s after its start, which gives 0 to 1000000 and 6000000 to
                // 7000000.
                if (control.CurrentPhase == InfoPhase.enPhase.ApplyCompound && control.CurrentPhasePassedTime >= 1)
                {
                    control.ProceedToNextPhase(); // the user has applied the compound
                }
            }

            Assert.Equal(ControlExperiment.enExperimentState.Idle, control.ExperimentState);
            var apply = InfoPhase.enPhase.ApplyCompound;
            var washIn = InfoPhase.enPhase.WashIn;
            var measurement = InfoPhase.enPhase.Measurement;
            var idle = InfoPhase.enPhase.Idle;
            // The second cycle repeats apply, wash-in and measurement. The last measurement leads
            // to Idle rather than to ApplyCompound because the series has no third entry.
            Assert.Equal(new[] { (idle, apply), (apply, washIn), (washIn, measurement), (measurement, apply), (apply, washIn), (washIn, measurement), (measurement, idle) }, transitions);
            // Worked numbers for the first cycle: apply runs 0 to 1 s, wash-in runs 2 s to 3 s,
            // and measurement runs 3 s to 6 s. The second cycle then starts at 6 s.
            Assert.Equal(new[]
            {
                (2, apply, 0L, 1000000L), (2, washIn, 1000000L, 3000000L), (2, measurement, 3000000L, 6000000L),
                (2, apply, 6000000L, 7000000L), (2, washIn, 7000000L, 9000000L), (2, measurement, 9000000L, 12000000L),
            }, finished);

            ExperimentLog log = control.Log;
            Assert.Equal(new[] { (0, "Glucose", 0L), (1, "Glucose", 1000L) }, log.TestSeries.Values.Select(c => (c.Index, c.Compound, c.Dose)));
            // The measurement intervals kept in the log are the same as the Measurement phases
            // reported by EvtPhaseFinished.
            Assert.Equal(new[] { (3000000L, 6000000L), (9000000L, 12000000L) }, log.GetMeasurementIntervals().Select(i => (i.From, i.To)));
            // The duration is the end of the last measurement, 12000000 µs, which is 12 s.
            Assert.Equal(12, log.Duration.TotalSeconds);
        }

        [Fact]
        public void InTheModeWithFixedDurationsTheWashInAndMeasurementLastTheirDurations()
        {
            var settings = new SettingsExperiment(0);
            // In this mode, apply still waits for ProceedToNextPhase, while wash-in and
            // measurement end by time.
            settings.ExperimentFlow.ExperimentMode = PropertyExperimentFlow.enExperimentMode.FixedDurations;
            settings.ExperimentFlow.PredefinedWashInDuration = 2;
            settings.ExperimentFlow.PredefinedMeasurementDuration = 3;
            var control = new ControlExperiment(0, settings, new InfoHeadstage());
            var finished = new List<(InfoPhase.enPhase, long, long)>();
            control.EvtPhaseFinished += e => finished.Add((e.Phase, e.TimestampFromInMicroSeconds, e.TimestampToInMicroSeconds));

            control.StartStopExperiment();
            for (long from = 0; from < 6500000; from += Signals.PacketDuration)
            {
                control.UpdateProgress(from, from + Signals.PacketDuration);
                // Proceeding after the packet that starts at 500000 closes the apply phase at
                // 600000, as the expected list shows.
                if (from == 500000)
                {
                    control.ProceedToNextPhase();
                }
            }

            // Wash-in runs from 0.6 s to 2.6 s and measurement from 2.6 s to 5.6 s, so each lasts
            // its full duration from 0.6 s onward.
            Assert.Equal(new[] { (InfoPhase.enPhase.ApplyCompound, 0L, 600000L), (InfoPhase.enPhase.WashIn, 600000L, 2600000L), (InfoPhase.enPhase.Measurement, 2600000L, 5600000L) }, finished);
            // With no predefined series, the control waits in a new apply phase instead of
            // stopping.
            Assert.Equal(InfoPhase.enPhase.ApplyCompound, control.CurrentPhase);
        }

        [Fact]
        public void AMarkerSetAfterAnEarlierOneWasCancelledGetsAnIndexOfItsOwn()
        {
            var settings = new SettingsExperiment(1);
            settings.ExperimentFlow.ExperimentMode = PropertyExperimentFlow.enExperimentMode.Manual;
            var control = new ControlExperiment(1, settings, new InfoHeadstage());
            var markers = new List<PropertyMarker>();
            control.EvtMarker += e => markers.Add(e.Marker);

            control.StartStopExperiment();
            for (long from = 0; from < 400000; from += Signals.PacketDuration)
            {
                if (from == 300000)
                {
                    // The list is filled by EvtMarker, so index 1 is the second marker that was
                    // raised.
                    markers[1].Cancel(); // the user cancels the second of three markers
                }

                control.InitMarker();
                control.UpdateProgress(from, from + Signals.PacketDuration);
            }

            // Key 1 of the cancelled marker is gone. The marker set after the cancel gets 3, not
            // the freed 1.
            Assert.Equal(new[] { 0, 2, 3 }, control.Log.Markers.Keys.OrderBy(k => k));
        }

        [Fact]
        public void AnEventIDGivesBackItsHeadstageAndEventType()
        {
            const int eventsPerHeadstage = 11; // the event entities the instrument declares per headstage (all but Undefined)

            // Headstage 3 is included so that headstage numbers with a gap before them are covered
            // as well.
            foreach (int headstage in new[] { 0, 1, 3 })
            {
                foreach (var experimentEvent in new[] { EventDefinitions.enExperimentEvent.ExperimentStart, EventDefinitions.enExperimentEvent.MeasurementStop, EventDefinitions.enExperimentEvent.Marker })
                {
                    int eventID = EventDefinitions.GetEventID(headstage, experimentEvent);

                    // Even with null as the second argument, GetExperimentID returns the headstage
                    // the ID was built from.
                    Assert.Equal(headstage, EventDefinitions.GetExperimentID(eventID, null));
                    Assert.Equal(experimentEvent, EventDefinitions.GetEventType(eventID, eventsPerHeadstage));
                }
            }
        }
    }
}
