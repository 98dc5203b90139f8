/*
 * Identifies a stream by Guid, source instrument, stream type and specific type, with a display
 * name. Equals and GetHashCode use the same four fields and ignore Name, so these objects can key
 * dictionaries and sets; Copy gives an independent duplicate and YaxSerialization handles XML.
 */
using CaldaNor;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Utilities;
using System;
using System.Collections.Generic;
using YAXLib;

namespace NorneMex.Core.Streams
{
    public class StreamID
    {
        public Guid Guid { get; set; }

        public InstrumentIdentifier SourceInstrumentID { get; private set; }

        //
        // Summary:
        //     This is a short typename.

        public EnStreamType StreamType { get; private set; }

        //
        // Summary:
        //     Specific typ definition of this stream. Goes further then TypeID

        public EnStreamSpecificType SpecificType { get; private set; }

        //
        // Summary:
        //     User descriptive name of the stream... used for end user descriptions

        public string Name { get; private set; }

        public StreamID(EnStreamType streamType, EnStreamSpecificType specificType, string name)
        {
            // Each constructed stream gets a fresh Guid; the source instrument is attached later
            // through SetSourceInstrument.
            Guid = Guid.NewGuid();
            SourceInstrumentID = null;
            StreamType = streamType;
            SpecificType = specificType;
            Name = name;
        }

        /// <summary>
        /// Needed by FromXmlString, whose YaxSerialization call requires new(); it leaves Guid
        /// empty and every reference null.
        /// </summary>
        public StreamID()
        {
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        public StreamID Copy()
        {
            // The initializer can use the private setters because it runs inside the class;
            // SourceInstrumentID is cloned, or stays null.
            return new StreamID
            {
                Guid = this.Guid,
                SourceInstrumentID = this.SourceInstrumentID?.Copy(),
                StreamType = this.StreamType,
                SpecificType = this.SpecificType,
                Name = this.Name
            };
        }

        /// <summary>
        /// Generates a StreamID class from an xml string.
        /// </summary>
        /// <param name="xmlString">The xml string.</param>
        /// <param name="streamID">The StreamID.</param>
        public static ResultTuple FromXmlString(string xmlString, out StreamID streamID)
        {
            return YaxSerialization.FromXmlString(xmlString, out streamID);
        }


        /// <summary>
        /// Sets the source instrument.
        /// </summary>
        /// <param name="sourceID">The source id.</param>
        public void SetSourceInstrument(InstrumentIdentifier sourceID)
        {
            SourceInstrumentID = sourceID;
        }

        /// <summary>
        /// Name is not compared, so IDs that differ only in name are equal. Null or non-StreamID
        /// arguments give false; SourceInstrumentID goes through its own Equals, two nulls counting
        /// as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            var comparedPort = obj as StreamID;

            if (ReferenceEquals(null, comparedPort))
                return false;

            if (Guid != comparedPort.Guid)
                return false;

            if (false == EqualityComparer<InstrumentIdentifier>.Default.Equals(SourceInstrumentID, comparedPort.SourceInstrumentID))
                return false;

            if (StreamType != comparedPort.StreamType)
                return false;

            return SpecificType == comparedPort.SpecificType;
        }

        /// <summary>
        /// Same rule as the override, but other must not be null.
        /// </summary>
        protected bool Equals(StreamID other)
        {
            return Guid == other.Guid && Equals(SourceInstrumentID, other.SourceInstrumentID) && StreamType == other.StreamType &&
                   SpecificType == other.SpecificType;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply by 397 wrap instead of throwing in a checked build; a
            // null SourceInstrumentID contributes 0, and only the fields Equals compares are
            // hashed, so equal IDs hash alike.
            unchecked
            {
                var hashCode = SourceInstrumentID != null ? SourceInstrumentID.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ Guid.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)StreamType;
                hashCode = (hashCode * 397) ^ (int)SpecificType;
                return hashCode;
            }
        }

        /// <summary>
        /// SourceInstrumentID must be set, otherwise reading UniqueName throws
        /// NullReferenceException.
        /// </summary>
        public string ToDebugString()
        {
            return $"StreamID: {SourceInstrumentID.UniqueName} {SourceInstrumentID.Guid} {Name} {StreamType} {SpecificType}";
        }

        /// <summary>
        /// Generates the xml string describing the object.
        /// </summary>
        public string GetXmlString()
        {
            return YaxSerialization.ToXmlString(this);
        }
    }
}
