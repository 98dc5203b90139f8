/*
 * Holds one trigger's settings and answers questions about them: its type, the start and stop
 * event streams with optional entity filters, pre- and post-trigger times, and a name.
 * GetTriggerMode turns the type, plus which streams are set, into None, Event or Timer. The paired
 * Is...Trigger methods test an incoming stream and entity against the configured slots, and treat
 * -1 on either side as "any entity". SetTriggerStreamIfNotExisting fills empty slots and raises
 * EvtConfigurationChanged through OnConfigurationChanged, while RemoveStreamID clears slots
 * silently. YAXLib attributes decide what happens when the info events, entity IDs or times are
 * missing from serialized XML.
 */
using System;
using Branelor.DataStream;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using YAXLib;

namespace NorneMex.Core.Instruments.TriggerHandling
{

    public class TriggerConfiguration
    {
        /// <summary>
        /// Leaves Name and both stream slots null and TriggerType at its enum default. Both entity
        /// filters start at -1, which the Is...Trigger methods read as "any entity".
        /// </summary>
        public TriggerConfiguration()
        {
            EventEntityIDStart = -1;
            EventEntityIDStop = -1;

            InfoEventStart = new InfoStreamEvent();
            InfoEventStop = new InfoStreamEvent();
        }

        /// <summary>
        /// Stores the settings as given, with no range checks and without raising
        /// EvtConfigurationChanged. The int preTrigger is widened into PreTriggerTimeMilliSec,
        /// while the post-trigger time is a long.
        /// </summary>
        public TriggerConfiguration(string name, EnTriggerType t, StreamID startID, StreamID stopID, long postTriggerTimeMilliSec, int preTrigger)
        {
            Name = name;
            TriggerType = t;
            EventStreamIDStart = startID;
            EventStreamIDStop = stopID;
            PostTriggerTimeMilliSec = postTriggerTimeMilliSec;
            PreTriggerTimeMilliSec = preTrigger;
            EventEntityIDStart = -1;
            EventEntityIDStop = -1;
            InitDefaultInforStreamEventStartStop();
        }

        /// <summary>
        /// Replaces both info events with fresh instances, the same state the parameterless
        /// constructor sets.
        /// </summary>
        public void InitDefaultInforStreamEventStartStop()
        {
            InfoEventStart = new InfoStreamEvent();
            InfoEventStop = new InfoStreamEvent();
        }

        /// <summary>
        /// Raised only by SetTriggerStreamIfNotExisting, never by the property setters, Copy or
        /// RemoveStreamID.
        /// </summary>
        public event Action<EventArgs> EvtConfigurationChanged;

        public EnTriggerType TriggerType { get; set; }

        public StreamID EventStreamIDStart { get; set; }

        [YAXCustomSerializer(typeof(InfoStreamEventSerializer))]
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public InfoStreamEvent InfoEventStart { get; set; }

        /// <summary>
        /// When the element is missing from XML, YAXLib supplies 0 rather than the -1 the
        /// constructors use. Such a configuration then matches only entity 0, or callers passing
        /// -1.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 0)]
        public int EventEntityIDStart { get; set; }

        public StreamID EventStreamIDStop { get; set; }

        [YAXCustomSerializer(typeof(InfoStreamEventSerializer))]
        [YAXErrorIfMissed(YAXExceptionTypes.Warning)]
        public InfoStreamEvent InfoEventStop { get; set; }


        [YAXErrorIfMissed(YAXExceptionTypes.Warning, DefaultValue = 0)]
        public int EventEntityIDStop { get; set; }


        public long PostTriggerTimeMilliSec { get; set; }

        public int PreTriggerTimeMilliSec { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Ignore means a missing StartTime or StopTime element loads as 0 without a warning.
        /// </summary>
        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long StartTime { get; set; }

        [YAXErrorIfMissed(YAXExceptionTypes.Ignore, DefaultValue = 0)]
        public long StopTime { get; set; }

        /// <summary>
        /// The handler list is read into a local once, so a handler that unsubscribes between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        private void OnConfigurationChanged()
        {
            Action<EventArgs> action = this.EvtConfigurationChanged;

            if (action != null)
            {
                action(EventArgs.Empty);
            }

        }

        /// <summary>
        /// Copies the names, type, stream references, entity IDs and times, but not the info
        /// events, StartTime, StopTime or event subscribers. Stream IDs are shared references, so
        /// changing one in place (as the sweep branch of SetTriggerStreamIfNotExisting does)
        /// changes both configurations.
        /// </summary>
        public void Copy(TriggerConfiguration tc)
        {
            Name = tc.Name;
            TriggerType = tc.TriggerType;
            EventStreamIDStart = tc.EventStreamIDStart;
            EventEntityIDStart = tc.EventEntityIDStart;
            EventStreamIDStop = tc.EventStreamIDStop;
            EventEntityIDStop = tc.EventEntityIDStop;
            PostTriggerTimeMilliSec = tc.PostTriggerTimeMilliSec;
            PreTriggerTimeMilliSec = tc.PreTriggerTimeMilliSec;

        }

        /// <summary>
        /// Event types yield Event only when the streams they need are set, and sweep and duration
        /// also need a positive post-trigger time. Example: EventSweep with a start stream but
        /// PostTriggerTimeMilliSec 0 gives None. Timer types yield Timer whatever the streams.
        /// NoTrigger, Continuous and any other value give None.
        /// </summary>
        public EnTriggerMode GetTriggerMode()
        {
            EnTriggerMode type = EnTriggerMode.None;

            switch (TriggerType)
            {
                case EnTriggerType.EventStart:
                    if (EventStreamIDStart != null)
                        type = EnTriggerMode.Event;
                    break;
                case EnTriggerType.EventStop:
                    if (EventStreamIDStop != null)
                        type = EnTriggerMode.Event;
                    break;
                case EnTriggerType.EventStartStop:
                    if (EventStreamIDStart != null && EventStreamIDStop != null)
                        type = EnTriggerMode.Event;
                    break;
                case EnTriggerType.EventSweep:
                    if (EventStreamIDStart != null && PostTriggerTimeMilliSec > 0)
                        type = EnTriggerMode.Event;
                    break;
                case EnTriggerType.EventDuration:
                    if (EventStreamIDStart != null && PostTriggerTimeMilliSec > 0)
                        type = EnTriggerMode.Event;
                    break;
                case EnTriggerType.TimerStart:
                    type = EnTriggerMode.Timer;
                    break;
                case EnTriggerType.TimerStop:
                    type = EnTriggerMode.Timer;
                    break;
                case EnTriggerType.NoTrigger:
                    break;
                case EnTriggerType.Continuous:
                    break;
            }

            return type;
        }

        /// <summary>
        /// The entity is checked against the start filter only, even though a toggle stream also
        /// fills the stop slot. Example: EventEntityIDStart 3 with entityID 5 gives false, while
        /// entityID -1 gives true.
        /// </summary>
        public bool IsToggleTrigger(StreamID streamID, int entityID)
        {
            if (IsToggleTrigger(streamID) && (EventEntityIDStart == entityID || EventEntityIDStart == -1 || entityID == -1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A toggle is EventStartStop with the same stream in both slots, so one stream alternately
        /// starts and stops.
        /// </summary>
        public bool IsToggleTrigger(StreamID streamID)
        {
            if (TriggerType == EnTriggerType.EventStartStop)
            {
                if (EventStreamIDStart != null && EventStreamIDStart.Equals(streamID) && EventStreamIDStart.Equals(EventStreamIDStop))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A toggle stream also passes this test, because it sits in the start slot.
        /// </summary>
        public bool IsStartTrigger(StreamID streamID, int entityID)
        {
            if (IsStartTrigger(streamID) && (EventEntityIDStart == entityID || EventEntityIDStart == -1 || entityID == -1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts both EventStart and EventStartStop, comparing only the start slot.
        /// </summary>
        public bool IsStartTrigger(StreamID streamID)
        {
            if (TriggerType == EnTriggerType.EventStartStop || TriggerType == EnTriggerType.EventStart)
            {
                if (EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Same wildcard rule as the start check, but using EventEntityIDStop.
        /// </summary>
        public bool IsStopTrigger(StreamID streamID, int entityID)
        {
            if (IsStopTrigger(streamID) && (EventEntityIDStop == entityID || EventEntityIDStop == -1 || entityID == -1))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts both EventStop and EventStartStop, comparing only the stop slot.
        /// </summary>
        public bool IsStopTrigger(StreamID streamID)
        {
            if (TriggerType == EnTriggerType.EventStartStop || TriggerType == EnTriggerType.EventStop)
            {
                if (EventStreamIDStop != null && EventStreamIDStop.Equals(streamID))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Sweep and duration triggers both key on the start slot and its entity filter; only the
        /// TriggerType test tells them apart.
        /// </summary>
        public bool IsSweepTrigger(StreamID streamID, int entityID)
        {
            if (IsSweepTrigger(streamID) && (EventEntityIDStart == entityID || EventEntityIDStart == -1 || entityID == -1))
            {
                return true;
            }

            return false;
        }
        public bool IsSweepTrigger(StreamID streamID)
        {
            if (TriggerType == EnTriggerType.EventSweep)
            {
                if (EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsDurationTrigger(StreamID streamID, int entityID)
        {
            if (IsDurationTrigger(streamID) && (EventEntityIDStart == entityID || EventEntityIDStart == -1 || entityID == -1))
            {
                return true;
            }

            return false;
        }

        public bool IsDurationTrigger(StreamID streamID)
        {
            if (TriggerType == EnTriggerType.EventDuration)
            {
                if (EventStreamIDStart != null && EventStreamIDStart.Equals(streamID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Prints the type, both stream IDs (or "null") and the post-trigger time, ending in a
        /// newline. Name, entity IDs and pre-trigger time are left out.
        /// </summary>
        public string DebugPrint()
        {
            return string.Format("TriggerConfig {0} {1} {2} {3}\n", this.TriggerType,
                this.EventStreamIDStart == null ? "null" : this.EventStreamIDStart.ToDebugString(), this.EventStreamIDStop == null ? "null" : this.EventStreamIDStop.ToDebugString(),
                this.PostTriggerTimeMilliSec);

        }

        /// <summary>
        /// Returns Name, which is null for an instance built with the parameterless constructor and
        /// not yet filled.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Either or both slots can match and be cleared, each resetting its entity filter to -1.
        /// TriggerType is not changed, so GetTriggerMode may then return None. No change event is
        /// raised.
        /// </summary>
        public void RemoveStreamID(StreamID streamID)
        {
            if (this.EventStreamIDStart != null)
            {
                if (this.EventStreamIDStart.Equals(streamID))
                {
                    this.EventStreamIDStart = null;
                    this.EventEntityIDStart = -1;
                }
            }
            if (this.EventStreamIDStop != null)
            {
                if (this.EventStreamIDStop.Equals(streamID))
                {
                    this.EventStreamIDStop = null;
                    this.EventEntityIDStop = -1;
                }
            }
        }

        /// <summary>
        /// The outer check only skips work when both slots are empty; the result equals
        /// IsStreamUsedAsTriggerStream(streamID). TriggerType is not consulted.
        /// </summary>
        public bool IsEventStreamUsed(StreamID streamID)
        {
            if (this.EventStreamIDStart != null || this.EventStreamIDStop != null)
            {
                if (this.EventStreamIDStart != null && this.EventStreamIDStart.Equals(streamID))
                {
                    return true;
                }
                if (this.EventStreamIDStop != null && this.EventStreamIDStop.Equals(streamID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// EventStart and EventStartStop fill only empty slots. With EventStartStop and both slots
        /// empty, the same stream goes into both, which makes it a toggle trigger, and the event is
        /// raised twice. EventSweep always takes the new entity. Other types are left unchanged.
        /// </summary>
        public void SetTriggerStreamIfNotExisting(StreamID streamID, int entityID)
        {
            if (TriggerType == EnTriggerType.EventStart)
            {
                if (this.EventStreamIDStart == null)
                {
                    this.EventStreamIDStart = streamID;
                    this.EventEntityIDStart = entityID;
                    this.OnConfigurationChanged();
                }
            }

            else if (TriggerType == EnTriggerType.EventStartStop)
            {
                if (this.EventStreamIDStart == null)
                {
                    this.EventStreamIDStart = streamID;
                    this.EventEntityIDStart = entityID;
                    this.OnConfigurationChanged();
                }
                if (this.EventStreamIDStop == null)
                {
                    this.EventStreamIDStop = streamID;
                    this.EventEntityIDStop = entityID;
                    this.OnConfigurationChanged();
                }
            }
            else if (TriggerType == EnTriggerType.EventSweep)
            {
                if (this.EventStreamIDStart != null)
                {
                    // Overwrites only the Guid on the existing StreamID object, keeping its other
                    // members, and raises no change event. Any configuration sharing this
                    // reference sees the new Guid.
                    this.EventStreamIDStart.Guid = streamID.Guid;
                    this.EventEntityIDStart = entityID;
                }
                else
                {
                    this.EventStreamIDStart = streamID;
                    this.EventEntityIDStart = entityID;
                    this.OnConfigurationChanged();
                }
            }
        }

        //Returns a string descibing what is represented in the trigger configuration in a "user friendly way"
        public string GetDisplayString()
        {
            // Starts with the type name and a space, then appends stream name and source
            // instrument instance per type. Types not listed return just that prefix.
            string triggerDescriptionstring = string.Format("{0} ", this.TriggerType);

            switch (this.TriggerType)
            {
                case EnTriggerType.EventStart:
                    if (EventStreamIDStart != null) triggerDescriptionstring += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
                    break;
                case EnTriggerType.EventStartStop:
                    if(EventStreamIDStart != null) triggerDescriptionstring += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
                    // The separating space is added even when the start stream is null.
                    triggerDescriptionstring += " ";
                    if(EventStreamIDStop != null) triggerDescriptionstring += string.Format("{0} ({1})", EventStreamIDStop.Name, EventStreamIDStop.SourceInstrumentID.Instance);
                    break;
                case EnTriggerType.EventDuration:
                    if (EventStreamIDStart != null) triggerDescriptionstring += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
                    // Integer division truncates: 2500 ms displays as "2 s", and 999 ms as "0 s".
                    triggerDescriptionstring += string.Format(" {0} s", this.PostTriggerTimeMilliSec / 1000);
                    break;
                case EnTriggerType.EventSweep:
                    if (EventStreamIDStart != null)
                    {
                        triggerDescriptionstring += string.Format("{0} ({1})", EventStreamIDStart.Name, EventStreamIDStart.SourceInstrumentID.Instance);
                    }
                    // Sweep times are shown unscaled in milliseconds, unlike the duration case.
                    triggerDescriptionstring += string.Format(" {0} ms", this.PostTriggerTimeMilliSec);
                    break;
            }
            return triggerDescriptionstring;
        }

        /// <summary>
        /// Compares the stream against whichever slots are set, ignoring TriggerType and entity
        /// filters.
        /// </summary>
        public bool IsStreamUsedAsTriggerStream(StreamID streamID)
        {

            if (EventStreamIDStart != null && EventStreamIDStop != null)
            {
                return EventStreamIDStart.Equals(streamID) || EventStreamIDStop.Equals(streamID);
            }
            else if (EventStreamIDStart != null)
            {
                return EventStreamIDStart.Equals(streamID);
            }
            else if (EventStreamIDStop != null)
            {
                return EventStreamIDStop.Equals(streamID);
            }
            return false;
        }

        /// <summary>
        /// Unlike the Is...Trigger methods, -1 is not a wildcard here: entities must match exactly.
        /// If the start stream matches but its entity differs, the stop slot is still tried.
        /// Example: both slots hold stream S with entities 1 and 2. Querying S with 2 fails the
        /// start test, then returns true from the stop test.
        /// </summary>
        public bool IsStreamUsedAsTriggerStream(StreamID streamID, int entityID)
        {
            if (EventStreamIDStart != null && EventStreamIDStop != null)
            {
                if (EventStreamIDStart.Equals(streamID) && EventEntityIDStart == entityID)
                {
                    return true;
                }
                if (EventStreamIDStop.Equals(streamID))
                {
                    return EventEntityIDStop == entityID;
                }
            }
            else if (EventStreamIDStart != null)
            {
                if (EventStreamIDStart.Equals(streamID))
                {
                    return EventEntityIDStart == entityID;
                }
            }
            else if (EventStreamIDStop != null)
            {
                if (EventStreamIDStop.Equals(streamID))
                {
                    return EventEntityIDStop == entityID;
                }
            }
            return false;
        }
    }


}
