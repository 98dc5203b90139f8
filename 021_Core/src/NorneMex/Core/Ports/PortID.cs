using CaldaNor;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using NorneMex.Utilities;
using System;
using YAXLib;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Two IDs are equal only when both have a parent instrument with equal IDs and the stream
    /// type, specific type and port type all match. Name is not compared.
    /// </summary>
    public class PortID : IEquatable<PortID>
    {
        #region Properties
        public string Name
        {
            get;
            set;
        }
        /// <summary>
        /// The parent is not written to XML, so a PortID read back by FromXmlString has a null
        /// parent and never equals any PortID, even itself.
        /// </summary>
        [YAXDontSerialize]
        public ISolnenorSuiteInstrument ParentInstrument { get; private set; }

        public EnStreamType StreamType { get; private set; }

        public EnStreamSpecificType StreamSpecificType { get; private set; }

        public Port.EnPortType PortType { get; private set; }
        #endregion Properties

        /// <summary>
        /// Leaves every property at its default, with ParentInstrument null.
        /// </summary>
        public PortID()
        {

        }

        public PortID(ISolnenorSuiteInstrument parentInstrument, EnStreamType streamType, EnStreamSpecificType specificType, Port.EnPortType portType)
        {
            ParentInstrument = parentInstrument;
            StreamType = streamType;
            StreamSpecificType = specificType;
            PortType = portType;
        }

        /// <summary>
        /// Gets the xml string of port ID.
        /// </summary>
        public string GetXmlString()
        {
            return this.ToXmlString<PortID>();
        }

        /// <summary>
        /// Create a PortID object from its xml string.
        /// </summary>
        /// <param name="xmlString">The xml string</param>
        /// <param name="portID">The created port ID</param>
        public static ResultTuple FromXmlString(string xmlString, out PortID portID)
        {
            return YaxSerialization.FromXmlString<PortID>(xmlString, out portID);
        }

        /// <summary>
        /// Indicates whether the current portID is equal to another portID.
        /// </summary>
        /// <param name="other">The port ID to compare with</param>
        public bool Equals(PortID other)
        {
            if (this.ParentInstrument != null && other.ParentInstrument != null && this.ParentInstrument.ID.Equals(other.ParentInstrument.ID))
            {
                if (this.StreamType == other.StreamType)
                {
                    if (this.StreamSpecificType == other.StreamSpecificType)
                    {
                        return this.PortType == other.PortType;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the port ID as a string for easier debugging
        /// </summary>
        /// <returns>PortID as string</returns>
        public string ToDebugString()
        {
            // Requires a parent instrument; a PortID without one throws here.
            return String.Format("PortType: {0}, Stream: {1}, Parent: {2} ({3})", this.PortType, this.StreamType, this.ParentInstrument.ID.UniqueName, this.ParentInstrument.ID.Instance);
        }
    }
}
