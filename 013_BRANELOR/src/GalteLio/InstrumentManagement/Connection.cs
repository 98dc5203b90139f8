using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Ports;
using System;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// Connection of a data out-port of one instrument to a data or trigger in-port of another instrument,
    /// the data counterpart of <see cref="SyncConnection"/>
    /// </summary>
    public class Connection : IEquatable<Connection>
    {
        public PortID InPortID { get; private set; }
        public InstrumentIdentifier InInstrument { get; private set; }
        public PortID OutPortID { get; private set; }
        public InstrumentIdentifier OutInstrument { get; private set; }
        /// <summary>
        /// Gets the value indicates that the Connection is hidden in GUI
        /// </summary>
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Used by deserialization. The fields are filled later through
        /// InitializeFromSerialization.
        /// </summary>
        public Connection()
        {
        }

        /// <summary>
        /// Takes the out side first and the in side second, the same order as
        /// InitializeFromSerialization.
        /// </summary>
        public Connection(InstrumentIdentifier outInstr, PortID outPortID, InstrumentIdentifier inInstr, PortID inPortID, bool isHidden)
        {
            InPortID = inPortID;
            InInstrument = inInstr;
            OutPortID = outPortID;
            OutInstrument = outInstr;
            this.IsHidden = isHidden;
        }

        /// <summary>
        /// Replaces the loaded IDs with the IDs of the live instruments and ports once they have
        /// been found.
        /// </summary>
        public void InitializeFromSerialization(InstrumentIdentifier outInstrID, PortID outPortID, InstrumentIdentifier inInstrID, PortID inPortID, bool isHidden)
        {
            InPortID = inPortID;
            InInstrument = inInstrID;
            OutPortID = outPortID;
            OutInstrument = outInstrID;
            IsHidden = isHidden;
        }

        #region IEquatable<Connection> Members

        /// <summary>
        /// Two connections are equal when they join the same ports of the same instruments.
        /// The port IDs of a loaded connection have no parent instrument yet, so they are compared by their types.
        /// </summary>
        public bool Equals(Connection other)
        {
            // List.Contains and List.Remove use this through IEquatable, so a separate instance
            // with the same instruments and port types counts as the same connection. other must
            // not be null. For the out port, only the stream types are compared.
            if (InInstrument.Equals(other.InInstrument) && OutInstrument.Equals(other.OutInstrument))
                if (InPortID.PortType == other.InPortID.PortType && InPortID.StreamType == other.InPortID.StreamType && InPortID.StreamSpecificType == other.InPortID.StreamSpecificType)
                    return OutPortID.StreamType == other.OutPortID.StreamType && OutPortID.StreamSpecificType == other.OutPortID.StreamSpecificType;
            return false;
        }

        #endregion

        public override string ToString()
        {
            return DebugPrint();
        }

        public string DebugPrint()
        {
            // Example output: "OutName (1) | Analog ---> InName (2) | Analog", giving out and in,
            // each as name, instance and stream type.
            return string.Format("{0} ({4}) | {1} ---> {2} ({5}) | {3}",
                OutInstrument.UniqueName, OutPortID.StreamType,
                InInstrument.UniqueName, InPortID.StreamType,
                OutInstrument.Instance, InInstrument.Instance);
        }

        public string GetXmlString()
        {
            // Connections.GetConnectionXmlElements parses this string back into an XElement.
            return NorneMex.Utilities.YaxSerialization.ToXmlString(this);
        }
    }
}
