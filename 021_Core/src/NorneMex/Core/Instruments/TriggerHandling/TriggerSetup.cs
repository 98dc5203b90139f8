/*
 * Holds an instrument's trigger settings. These are two indexed trigger configurations, a separate
 * start and a separate stop configuration, per-stream records that mark each stream as continuous
 * or as bound to one of the two indexed triggers, and the list of streams offered as trigger
 * sources. Most queries take a stream and an optional entity id; the shorter overloads pass -1,
 * the any-entity value. They report through two out flags whether TriggerConfig1 (index 0) or
 * TriggerConfig2 (index 1) matched. Removing an offered trigger stream cascades into both
 * configurations and into the per-stream records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Branelor.DataStream;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

using YAXLib;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    public class TriggerSetup
    {
        /// <summary>
        /// YAXLib writes Version as an attribute of the class element rather than as a child
        /// element; the private setter leaves the constructor as the only place in this class that
        /// assigns it.
        /// </summary>
        [YAXAttributeForClass]
        public int Version { get; private set; }

        public TriggerConfiguration TriggerConfig1 { get; set; }
        public TriggerConfiguration TriggerConfig2 { get; set; }

        public TriggerConfiguration StartTriggerConfiguration { get; set; }
        public TriggerConfiguration StopTriggerConfiguration { get; set; }

        /// <summary>
        /// Only the constructor assigns this; records are added, changed and removed through
        /// methods of this class or of the collection itself.
        /// </summary>
        public TriggerStreamConfigurationCollection TriggerStreamConfigurationCollection { get; private set; }

        public TriggerStreamInfoList AvailableTriggerStreams { get; set; }




        /// <summary>
        /// Builds the four default configurations first and then the empty collections, so a fresh
        /// setup has non-null configurations, which the Is... queries dereference without checks.
        /// </summary>
        public TriggerSetup()
        {
            Version = 2;

            this.CreateInstance();

            this.TriggerStreamConfigurationCollection = new TriggerStreamConfigurationCollection();

            this.AvailableTriggerStreams = new TriggerStreamInfoList();

        }

        private void CreateInstance()
        {
            // TriggerConfig1 is the sweep trigger at index 0 and TriggerConfig2 the start/stop
            // trigger at index 1; TriggerConfigurationIndex values 0 and 1 and the index1/index2
            // out flags refer to these positions.
            TriggerConfig1 = new TriggerConfiguration("Sweep Trigger", EnTriggerType.EventSweep, null, null, 500, 0);
            TriggerConfig2 = new TriggerConfiguration("Toggle Trigger2 ", EnTriggerType.EventStartStop, null, null, -1, 0);

            // The start and stop configurations are filled field by field with zero pre- and
            // post-trigger times; their event streams are assigned later by
            // SetStartTriggerEventStreamID and SetStopTriggerEventStreamID.
            StartTriggerConfiguration = new TriggerConfiguration();
            StartTriggerConfiguration.TriggerType = EnTriggerType.EventStart;

            StartTriggerConfiguration.PreTriggerTimeMilliSec = 0;
            StartTriggerConfiguration.PostTriggerTimeMilliSec = 0;

            StartTriggerConfiguration.Name = "Start Trigger";
            StartTriggerConfiguration.StartTime = 0;
            StartTriggerConfiguration.StopTime = 0;

            StopTriggerConfiguration = new TriggerConfiguration();
            StopTriggerConfiguration.TriggerType = EnTriggerType.EventStop;

            StopTriggerConfiguration.PreTriggerTimeMilliSec = 0;
            StopTriggerConfiguration.PostTriggerTimeMilliSec = 0;

            StopTriggerConfiguration.Name = "Stop Trigger";
            StopTriggerConfiguration.StartTime = 0;
            StopTriggerConfiguration.StopTime = 100000000000L;
        }

        /// <summary>
        /// Runs the default info-stream initialisation on all four configurations; TriggerConfig1
        /// goes through a one-element loop and the other three are called directly, with the same
        /// effect.
        /// </summary>
        public void InitTriggerConfigurationInfoStreamEvent()
        {
            foreach (TriggerConfiguration triggerConfig in new[] { TriggerConfig1 })
            {
                triggerConfig.InitDefaultInforStreamEventStartStop();
            }
            TriggerConfig2.InitDefaultInforStreamEventStartStop();
            StartTriggerConfiguration.InitDefaultInforStreamEventStartStop();
            StopTriggerConfiguration.InitDefaultInforStreamEventStartStop();
        }


        /// <summary>
        /// Registers the stream as always recorded and not triggered, for any entity; its trigger
        /// index stays -1 from the constructor. Adding the same stream twice creates two records,
        /// and lookups that stop at the first match then read only the earlier one.
        /// </summary>
        public void AddContinuousStream(StreamID streamID)
		{
            var triggerStreamConfiguration = new TriggerStreamConfiguration(streamID)
            {
                IsContinuous = true,
                IsTriggered = false,
            };
		    this.TriggerStreamConfigurationCollection.Add(triggerStreamConfiguration);

		}

        /// <summary>
        /// Same as above but for one entity; only the collection's entity-aware
        /// SetTriggerConfiguration overload, called with this entity id, reaches this record.
        /// </summary>
        public void AddContinuousStream(StreamID streamID, int entityID)
        {
            var triggerStreamConfiguration = new TriggerStreamConfiguration(streamID, entityID)
            {
                IsContinuous = true,
                IsTriggered = false,
            };
            this.TriggerStreamConfigurationCollection.Add(triggerStreamConfiguration);
        }


        public void SetTriggerConfiguration(StreamID triggerStreamIDStart, StreamID triggerStreamIDStop, StreamID streamID,
            bool isContinuous, bool isTriggered, int triggerIndex)
        {
            this.TriggerStreamConfigurationCollection.SetTriggerConfiguration(streamID, isContinuous, isTriggered, triggerIndex);
        }

        /// <summary>
        /// Updates only records stored with entity id -1, so records added for a specific entity
        /// stay unchanged. Example: after AddContinuousStream(s) and AddContinuousStream(s, 3),
        /// calling this with isTriggered true and triggerIndex 1 changes only the first record.
        /// </summary>
        public void SetTriggerConfiguration(StreamID streamID,
            bool isContinuous, bool isTriggered, int triggerIndex)
        {        
            this.TriggerStreamConfigurationCollection.SetTriggerConfiguration(streamID, isContinuous, isTriggered, triggerIndex);
        }

        /// <summary>
        /// Sets only the start configuration's start stream, which IsStartTriggerStreamID compares
        /// against.
        /// </summary>
        public void SetStartTriggerEventStreamID(StreamID triggerStreamID)
        {
            this.StartTriggerConfiguration.EventStreamIDStart = triggerStreamID;
        }


        public void SetStopTriggerEventStreamID(StreamID triggerStreamID)
        {
            this.StopTriggerConfiguration.EventStreamIDStop = triggerStreamID;
        }


        /// <summary>
        /// Deletes every record for the stream, whatever its entity id.
        /// </summary>
        public void RemoveStream(StreamID streamID)
        {
            this.TriggerStreamConfigurationCollection.Remove(streamID);
        }

        /// <summary>
        /// Returns the collection's own list, not a copy, so changes made to it change this setup.
        /// </summary>
        public List<TriggerStreamConfiguration> GetAllStreamIDs()
        {
            return this.TriggerStreamConfigurationCollection.TriggerStreamConfigurations;
        }



        /// <summary>
        /// Builds a new list on each call, with list position equal to the trigger index used
        /// elsewhere; the start and stop configurations are not in it.
        /// </summary>
        public List<TriggerConfiguration> GetTriggerConfigurations()
        {
            return new List<TriggerConfiguration>() {this.TriggerConfig1, this.TriggerConfig2};
        }

        /// <summary>
        /// Maps the stream's trigger index to the out flags. A value of -1 (no record, first record
        /// not triggered, or index cleared) returns false; 0 sets index1 and 1 sets index2, and
        /// both return true.
        /// </summary>
        public bool IsTriggeredStreamID(StreamID streamID, out bool index1, out bool index2)
        {
            index1 = false;
            index2 = false;

            int triggerIndex = this.TriggerStreamConfigurationCollection.GetTriggerIndex(streamID);
            switch (triggerIndex)
            {
                case -1:
                    return false;
                case 0:
                    index1 = true;
                    break;
                case 1:
                    index2 = true;
                    break;
            }
            return true;
        }

        public bool IsContinuousStream(StreamID streamID)
        {
            return this.TriggerStreamConfigurationCollection.IsContinuousStream(streamID);
        }

        /// <summary>
        /// -1 asks for an any-entity match.
        /// </summary>
        public bool IsToggleTrigger(StreamID streamID, out bool index1, out bool index2)
        {
            return IsToggleTrigger(streamID, -1, out index1, out index2);
        }

        /// <summary>
        /// Both configurations are evaluated before the results are combined, so index1 and index2
        /// each report their own match even when the first one already matched; the start, stop,
        /// sweep and duration checks below follow the same pattern.
        /// </summary>
        public bool IsToggleTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
            index1 = TriggerConfig1.IsToggleTrigger(streamID, entityID);
            index2 = TriggerConfig2.IsToggleTrigger(streamID, entityID);

            return index1 || index2;
        }

        public bool IsStartTrigger(StreamID streamID, out bool index1, out bool index2)
        {
            return IsStartTrigger(streamID, -1, out index1, out index2);
        }

        public bool IsStartTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
            index1 = TriggerConfig1.IsStartTrigger(streamID, entityID);
            index2 = TriggerConfig2.IsStartTrigger(streamID, entityID);
            return index1 || index2;
        }


        public bool IsStopTrigger(StreamID streamID, out bool index1, out bool index2)
        {
            return IsStopTrigger(streamID, -1, out index1, out index2);
        }

        public bool IsStopTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
            index1 = TriggerConfig1.IsStopTrigger(streamID, entityID);
            index2 = TriggerConfig2.IsStopTrigger(streamID, entityID);
            return index1 || index2;
        }

        public bool IsSweepTrigger(StreamID streamID, out bool index1, out bool index2)
		{
            return IsSweepTrigger(streamID, -1, out index1, out index2);
		}

        public bool IsSweepTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
            index1 = TriggerConfig1.IsSweepTrigger(streamID, entityID);
            index2 = TriggerConfig2.IsSweepTrigger(streamID, entityID);
            return index1 || index2;
        }

        public bool IsDurationTrigger(StreamID streamID, out bool index1, out bool index2)
		{
            return IsDurationTrigger(streamID, -1, out index1, out index2);
        }

        public bool IsDurationTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
            index1 = TriggerConfig1.IsDurationTrigger(streamID, entityID);
            index2 = TriggerConfig2.IsDurationTrigger(streamID, entityID);
            return index1 || index2;
        }

        /// <summary>
        /// Debug.Print is compiled only into builds with DEBUG defined; the string on the line
        /// above is still built in other builds.
        /// </summary>
        public void DebugPrint()
        {
            var result = "TriggerConfig1: " + TriggerConfig1.DebugPrint() + "TriggerConfig2: " + TriggerConfig2.DebugPrint() + "\n" + TriggerStreamConfigurationCollection.ToDebugString();

            Debug.Print(result);
        }

        /// <summary>
        /// The new entry gets entity id -1 and keeps a copy of the event info only when that info
        /// lists entities.
        /// </summary>
        public void AddAvailableTriggerStream(StreamID streamID, InstrumentIdentifier sourceInstrumentID, InfoStreamEvent infoStreamEvent)
        {
            this.AvailableTriggerStreams.Add(streamID, sourceInstrumentID, infoStreamEvent);
        }

        /// <summary>
        /// Order matters: the stream is first removed from both configurations, then each
        /// configuration is asked whether it still uses it. Only a configuration that answers yes
        /// has its per-stream records reset from its index to -1. The removal from the offered list
        /// matches only an entry with entity id -1.
        /// </summary>
        public void RemoveAvailableTriggerStream(StreamID streamID, InstrumentIdentifier sourceInstrumentID)
        {
            this.AvailableTriggerStreams.Remove(streamID, sourceInstrumentID);

            TriggerConfig1.RemoveStreamID(streamID);
            TriggerConfig2.RemoveStreamID(streamID);

            var config1 = TriggerConfig1.IsStreamUsedAsTriggerStream(streamID);
            var config2 = TriggerConfig2.IsStreamUsedAsTriggerStream(streamID);

            if (config1 || config2)
            {
                this.TriggerStreamConfigurationCollection.HandleTriggerEventStreamRemoval(config1, config2);
            }
        }

        public bool IsTrigger(StreamID streamID, out bool index1, out bool index2)
        {
            return IsTrigger(streamID, -1, out index1, out index2);
        }

        /// <summary>
        /// Unlike the typed checks above, this asks each configuration whether the stream is used
        /// as a trigger at all.
        /// </summary>
        public bool IsTrigger(StreamID streamID, int entityID, out bool index1, out bool index2)
        {
		    index1 = false;
	        index2 = false;

	        if (TriggerConfig1.IsStreamUsedAsTriggerStream(streamID, entityID))
	        {
	            index1 = true;
	        }

	        if (TriggerConfig2.IsStreamUsedAsTriggerStream(streamID, entityID))
	        {
	            index2 = true;
	        }

	        return index1 || index2;
		}

        /// <summary>
        /// Copies the Guid onto every offered trigger stream with the same stream type, specific
        /// type and source instrument. Several entries can match and all are updated; none matching
        /// changes nothing. The entry's SourceInstrumentID is compared, not the source held in its
        /// stream id.
        /// </summary>
        public void SetAvailableTriggerStreamsGuidIfExisting(StreamID streamID)
        {
            foreach (var availableTriggerStream in AvailableTriggerStreams.AvailableTriggerStreams)
            {
                if(availableTriggerStream.TriggerStreamID.StreamType != streamID.StreamType)
                    continue;

                if (availableTriggerStream.TriggerStreamID.SpecificType != streamID.SpecificType)
                    continue;

                if(!availableTriggerStream.SourceInstrumentID.Equals(streamID.SourceInstrumentID))
                    continue;

                availableTriggerStream.TriggerStreamID.Guid = streamID.Guid;
            }
        }

	    public bool IsStartTriggerStreamID(StreamID streamID)
	    {
	        return IsStartTriggerStreamID(streamID, -1);
	    }

        /// <summary>
        /// Once the stream equals the configured start stream, it matches if the entity id is the
        /// same, if the configured id is -1, or if the queried id is -1. Example: with configured
        /// 3, query 3 gives true, query -1 gives true and query 5 gives false; with configured -1,
        /// any query gives true. A null start stream or a different stream gives false.
        /// </summary>
        public bool IsStartTriggerStreamID(StreamID streamID, int entityID)
        {
            var startTrigger = StartTriggerConfiguration.EventStreamIDStart;

            if (startTrigger != null)
            {
                var equal = this.StartTriggerConfiguration.EventStreamIDStart.Equals(streamID);
                
                if (equal)
                {
                    if (StartTriggerConfiguration.EventEntityIDStart == entityID)
                        return true;

                    // triggerconfiguration entity id is any, so a start trigger for entity is given
                    if (StartTriggerConfiguration.EventEntityIDStart == TriggerStreamConfiguration.AnyEntityID)
                        return true;

                    return entityID == TriggerStreamConfiguration.AnyEntityID;
                }

                return false;
            }

            return false;
        }

        public bool IsStopTriggerStreamID(StreamID streamID)
        {
            return IsStopTriggerStreamID(streamID, -1);
        }

        /// <summary>
        /// Same matching rules as IsStartTriggerStreamID, applied to the stop configuration's stop
        /// stream and stop entity.
        /// </summary>
        public bool IsStopTriggerStreamID(StreamID streamID, int entityID)
        {
            var stopTrigger = this.StopTriggerConfiguration.EventStreamIDStop;

            if (stopTrigger != null)
            {
                var equal = this.StopTriggerConfiguration.EventStreamIDStop.Equals(streamID);

                if (equal)
                {
                    if (StopTriggerConfiguration.EventEntityIDStop == entityID)
                        return true;

                    // triggerconfiguration entity id is any, so a stop trigger for entity is given
                    if (StopTriggerConfiguration.EventEntityIDStop == TriggerStreamConfiguration.AnyEntityID)
                        return true;

                    return entityID == TriggerStreamConfiguration.AnyEntityID;
                }

                return false;
            }

            return false;
        }
    }
}
