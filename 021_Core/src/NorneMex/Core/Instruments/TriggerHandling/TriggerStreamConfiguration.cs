/*
 * Defines the per-stream trigger record and the list that holds these records. Each record ties a
 * stream, and optionally one entity, to a continuous flag, a triggered flag and the index of the
 * trigger configuration it follows; -1 stands for both "any entity" and "no index". Lookups scan
 * in insertion order and stop at the first record for a stream. Updates visit every record with
 * the given stream and entity, and removal deletes all records for the stream.
 */
using System.Collections.Generic;
using System.Linq;

using NorneMex.Core.Streams;

using YAXLib;

namespace NorneMex.Core.Instruments.TriggerHandling
{
	public class TriggerStreamConfiguration
    {
        /// <summary>
        /// Matching code elsewhere treats a record or a query carrying this value as covering every
        /// entity.
        /// </summary>
        public const int AnyEntityID = -1;

        public StreamID StreamID { get; private set; }

        /// <summary>
        /// If this attribute is missing when YAXLib reads the XML, it reports a warning and uses
        /// -1.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning, DefaultValue = TriggerStreamConfiguration.AnyEntityID)] 
        public int EntityID { get; private set; }

        public bool IsContinuous { get; set; }
		public bool IsTriggered { get; set; }

        public int TriggerConfigurationIndex { get; set; }
        /// <summary>
        /// The no-index marker; GetTriggerIndex returns it and HandleTriggerEventStreamRemoval
        /// writes it.
        /// </summary>
        public static int INVALID_TRIGGERINDEX = -1;

        /// <summary>
        /// Leaves StreamID null; the other constructors set it.
        /// </summary>
        public TriggerStreamConfiguration()
        {
            this.TriggerConfigurationIndex = INVALID_TRIGGERINDEX;
            this.EntityID = TriggerStreamConfiguration.AnyEntityID;
        }

        public TriggerStreamConfiguration(StreamID streamID)
        {
            this.StreamID = streamID;
            this.EntityID = TriggerStreamConfiguration.AnyEntityID;
            this.TriggerConfigurationIndex = INVALID_TRIGGERINDEX;
        }

        public TriggerStreamConfiguration(StreamID streamID, int entityID) 
        {
            this.StreamID = streamID;
            this.EntityID = entityID;
            this.TriggerConfigurationIndex = INVALID_TRIGGERINDEX;
        }

        /// <summary>
        /// Example: a stream named S that is continuous, not triggered and has no index gives "S c:
        /// True t: False i: -1".
        /// </summary>
        public string ToDebugString()
	    {
            return 
                string.Format("{0} c: {1} t: {2} i: {3}", StreamID.Name, IsContinuous, IsTriggered, TriggerConfigurationIndex);
	    }
    }


    public class TriggerStreamConfigurationCollection
    {
        public List<TriggerStreamConfiguration> TriggerStreamConfigurations { get; private set; }


        public TriggerStreamConfigurationCollection()
        {
            this.TriggerStreamConfigurations = new List<TriggerStreamConfiguration>();
        }

        public void Add(TriggerStreamConfiguration conf)
        {
            this.TriggerStreamConfigurations.Add(conf);
        }

        public void Remove(StreamID streamID)
        {
            this.TriggerStreamConfigurations.RemoveAll(a => a.StreamID.Equals(streamID));
        }

        /// <summary>
        /// Only the first record whose stream matches decides, whatever its entity. It yields its
        /// index when triggered and -1 otherwise, even if a later record for another entity is
        /// triggered.
        /// </summary>
        public int GetTriggerIndex(StreamID streamID)
        {

		    foreach (var triggerStreamConfiguration in TriggerStreamConfigurations)
		    {
		        if (triggerStreamConfiguration.StreamID.Equals(streamID))
		        {
		            if (triggerStreamConfiguration.IsTriggered)
		            {
		                return triggerStreamConfiguration.TriggerConfigurationIndex;
		            }
		            else
		            {
		                return TriggerStreamConfiguration.INVALID_TRIGGERINDEX;
		            }
		        }
		    }

		    return TriggerStreamConfiguration.INVALID_TRIGGERINDEX;
		}

        /// <summary>
        /// Matches on the stream alone, for any entity.
        /// </summary>
        public bool Contains(StreamID streamID)
		{
		    return TriggerStreamConfigurations.Any(a => a.StreamID.Equals(streamID));
        }

        public void SetTriggerConfiguration(StreamID streamID, bool isContinuous, bool isTriggered, int triggerIndex)
        {
            SetTriggerConfiguration(streamID, TriggerStreamConfiguration.AnyEntityID, isContinuous, isTriggered, triggerIndex);
        }

        /// <summary>
        /// Updates every record with this stream and exactly this entity id; -1 matches only
        /// records stored with -1, and an unknown stream or entity changes nothing.
        /// </summary>
        public void SetTriggerConfiguration(StreamID streamID, int entityID, bool isContinuous, bool isTriggered, int triggerIndex)
        {
            foreach (var triggerStreamConfiguration in this.TriggerStreamConfigurations)
            {
                if (triggerStreamConfiguration.StreamID.Equals(streamID))
                {
                    if (triggerStreamConfiguration.EntityID == entityID)
                    {
                        triggerStreamConfiguration.IsContinuous = isContinuous;
                        triggerStreamConfiguration.IsTriggered = isTriggered;
                        triggerStreamConfiguration.TriggerConfigurationIndex = triggerIndex;
                    }
                }
            }
        }

        /// <summary>
        /// The first record for the stream decides; no record gives false.
        /// </summary>
        public bool IsContinuousStream(StreamID streamID)
        {
            foreach (var triggerStreamConfiguration in this.TriggerStreamConfigurations)
            {
                if (triggerStreamConfiguration.StreamID.Equals(streamID))
                {
                    return triggerStreamConfiguration.IsContinuous;
                }
            }

            return false;
        }

        public string ToDebugString()
        {
            var result = "TriggerStreamConfiguration\n";

            foreach (var triggerStreamConfiguration in this.TriggerStreamConfigurations)
            {
                result += triggerStreamConfiguration.ToDebugString() + "\n";
            }

            return result;
        }

        /// <summary>
        /// Clears the index of each record pointing at configuration 0 when config1 is true and at
        /// configuration 1 when config2 is true. IsTriggered is left as it is, so GetTriggerIndex
        /// then returns -1 for those records. Example: with config1 true and config2 false, records
        /// with index 0 become -1 and records with index 1 keep their index.
        /// </summary>
        public void HandleTriggerEventStreamRemoval(bool config1, bool config2)
	    {
		    foreach (var triggerStreamConfiguration in this.TriggerStreamConfigurations)
		    {
		        if (triggerStreamConfiguration.TriggerConfigurationIndex == 0 && config1)
		        {
		            triggerStreamConfiguration.TriggerConfigurationIndex = TriggerStreamConfiguration.INVALID_TRIGGERINDEX;
		        }

		        if (triggerStreamConfiguration.TriggerConfigurationIndex == 1 && config2)
		        {
		            triggerStreamConfiguration.TriggerConfigurationIndex = TriggerStreamConfiguration.INVALID_TRIGGERINDEX;
		        }
		    }
	    }
    }
}
