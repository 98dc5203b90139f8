/*
 * Describes the streams that can serve as trigger sources and keeps them in a list for display and
 * removal. Each entry holds the trigger stream, an entity id that defaults to -1, the source
 * instrument and, when the supplied event info has entities, a copy of that info. Removal builds a
 * probe entry and relies on value equality over stream, entity and source, so an entry is found
 * only when all three match.
 */
using System.Collections.Generic;

using Branelor.DataStream;

using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Streams;

using YAXLib;

namespace NorneMex.Core.Instruments.TriggerHandling
{
    public class TriggerStreamInfo
    {
        public StreamID TriggerStreamID { get; set; }
        
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning, DefaultValue = TriggerStreamConfiguration.AnyEntityID)]
        public int TriggerEntityID { get; set; }
        
        public InstrumentIdentifier SourceInstrumentID { get; set; }
       
        /// <summary>
        /// If this element is missing in the XML, YAXLib reports a warning and leaves it null.
        /// </summary>
        [YAXErrorIfMissedAttribute(YAXExceptionTypes.Warning, DefaultValue = null)]
        public InfoStreamEvent InfoTriggerStream { get; set; }

        public TriggerStreamInfo()
        {
            TriggerEntityID = TriggerStreamConfiguration.AnyEntityID;
        }

        /// <summary>
        /// The event info is copied into a new instance only when it has at least one entity;
        /// otherwise InfoTriggerStream stays null.
        /// </summary>
        public TriggerStreamInfo(StreamID triggerStreamID, InstrumentIdentifier sourceInstrumentID, InfoStreamEvent infoStreamEvent)
        {
            this.TriggerStreamID = triggerStreamID;
            this.TriggerEntityID = TriggerStreamConfiguration.AnyEntityID;
            this.SourceInstrumentID = sourceInstrumentID;
            if (infoStreamEvent != null && infoStreamEvent.Entities != null && infoStreamEvent.Entities.Count > 0)
            {
                InfoTriggerStream = new InfoStreamEvent();
                InfoTriggerStream.Copy(infoStreamEvent);
            }
        }
      
        public TriggerStreamInfo(StreamID triggerStreamID, int triggerEntityId, InstrumentIdentifier sourceInstrumentID)
		{
			this.TriggerStreamID = triggerStreamID;
		    this.TriggerEntityID = triggerEntityId;
		    this.SourceInstrumentID = sourceInstrumentID;
		}

		/// <summary>
		/// All three parts must match; entity ids are compared as plain numbers, so -1 equals only
		/// -1 here.
		/// </summary>
		protected bool Equals(TriggerStreamInfo other)
		{
			var streamIdEqual = TriggerStreamID.Equals(other.TriggerStreamID);
		    var entityIdEqual = TriggerEntityID == other.TriggerEntityID;
		    var sourceEqual = SourceInstrumentID.Equals(other.SourceInstrumentID);

			return streamIdEqual && entityIdEqual && sourceEqual;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// The runtime types must be identical, so an instance of a derived type never equals a
			// base instance.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((TriggerStreamInfo)obj);
		}

		/// <summary>
		/// TriggerEntityID is left out, so entries that differ only by entity share a hash; equal
		/// entries still always hash equally.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				return (
				           (this.TriggerStreamID != null ? this.TriggerStreamID.GetHashCode() : 0) * 397) ^ (this.SourceInstrumentID != null ? this.SourceInstrumentID.GetHashCode() : 0);
			}
		}
	}


    public class TriggerStreamInfoList
    {
        public List<TriggerStreamInfo> AvailableTriggerStreams { get; private set; }

        /// <summary>
        /// Built fresh on each read, with one string per entry in list order: the stream name
        /// followed by the source instance in parentheses.
        /// </summary>
        public List<string> DisplayNames
        {
            get
            {
                var result = new List<string>();

                foreach (var stream in AvailableTriggerStreams)
                {
                    result.Add(string.Format("{0} ({1})", stream.TriggerStreamID.Name, stream.SourceInstrumentID.Instance));
                }

                return result;
            }
        }

        public TriggerStreamInfoList()
        {
            this.AvailableTriggerStreams = new List<TriggerStreamInfo>();
        }

        public void Add(StreamID streamID, InstrumentIdentifier sourceInstrumentID, InfoStreamEvent infoStreamEvent)
        {
            this.AvailableTriggerStreams.Add(new TriggerStreamInfo(streamID, sourceInstrumentID, infoStreamEvent));
        }

        public void Add(StreamID streamID, int entityID, InstrumentIdentifier sourceInstrumentID)
        {
            this.AvailableTriggerStreams.Add(new TriggerStreamInfo(streamID, entityID, sourceInstrumentID));
        }

        /// <summary>
        /// The probe has entity id -1, so this removes the first entry with this stream, this
        /// source and entity -1; entries added with a specific entity are untouched, and
        /// List.Remove stops at the first equal entry.
        /// </summary>
        public void Remove(StreamID streamID, InstrumentIdentifier sourceInstrumentID)
        {
            var triggerStreamInfo = new TriggerStreamInfo(streamID, sourceInstrumentID, null);
            this.AvailableTriggerStreams.Remove(triggerStreamInfo);
        }

        /// <summary>
        /// Removes the first entry that matches the stream, the source and this entity.
        /// </summary>
        public void Remove(StreamID streamID, int entityID, InstrumentIdentifier sourceInstrumentID)
        {
            var triggerStreamInfo = new TriggerStreamInfo(streamID, entityID, sourceInstrumentID);
            this.AvailableTriggerStreams.Remove(triggerStreamInfo);
        }
    }
}
