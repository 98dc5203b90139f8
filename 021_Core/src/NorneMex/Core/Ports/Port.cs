/*
 * Base type for ports: it holds a port's ID, multiplicity and connection count, and decides
 * whether the port may connect to another port. CanConnectToOutPort first checks multiplicity
 * against NumberOfConnections. If that passes, it compares the stream type and specific type of
 * the two port IDs. It returns an OK tuple, or a fail tuple whose message gives the reason.
 */
using CaldaNor;
using NorneMex.Core.Streams;

namespace NorneMex.Core.Ports
{
    public abstract class Port
    {
        /// <summary>
        /// Port type
        /// </summary>
        public enum EnPortType
        {
            Unknown,
            Input,
            Output,
            TriggerInput,

            /// <summary>
            /// These aliases reuse the values of the members above, so In equals Input, and both
            /// Out and DataPortOutput equal Output.
            /// </summary>
            In = Input,
            Out = Output,
            Trigger = TriggerInput,
            DataPortOutput = Output
        }

        #region properties
        /// <summary>
        /// The port ID
        /// </summary>
        public PortID ID { get; protected set; }

        /// <summary>
        /// Port description
        /// </summary>
        public string Description { get; protected set; }

        /// <summary>
        /// Indicates if we could have multiple connections against this port.
        /// </summary>
        public EnPortMultiplicity PortMultiplicity { get; protected set; }

        /// <summary>
        /// Keeps track of how many connections we have on this port
        /// </summary>
        public int NumberOfConnections { get; set; }
        #endregion properties

        public Port()
        {

        }

        #region public methods
        /// <summary>
        /// Returns a tuple indicating if it's possible to connect to a given DataOutPort based on compatible port ids and port multiplicities.
        /// </summary>
        /// <param name="outPort">The output port to connect to</param>
        public virtual ResultTuple CanConnectToOutPort(Port outPort)
        {
            // Multiplicity is checked first; if it fails, its message is returned and the stream
            // types are never compared.
            var result = CanConnectBasedOnPortMultiplicity();
            if (result.IsOK())
            {
                // Stream types must match exactly; only the specific type has wildcard and
                // compatibility rules.
                if (ID.StreamType == outPort.ID.StreamType)
                {
                    // DontCare on this port accepts any specific type on the other port, but only
                    // in this direction: a DontCare on the other port does not match a concrete
                    // type here and falls through to the fail branch.
                    if (ID.StreamSpecificType == EnStreamSpecificType.DontCare ||
                        ID.StreamSpecificType == outPort.ID.StreamSpecificType)
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else if (ID.StreamSpecificType == EnStreamSpecificType.ElectrodeData &&
                        outPort.ID.StreamSpecificType == EnStreamSpecificType.FilteredData)
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else if (ID.StreamSpecificType == EnStreamSpecificType.ElectrodeData &&
                        outPort.ID.StreamSpecificType == EnStreamSpecificType.CrossChannelData)
                    {
                        result = ResultTuple.CreateOkTuple();
                    }
                    else
                    {
                        result = ResultTuple.CreateFailTuple("Cannot connect: Port stream specific types do not match");
                    }
                }
                else
                {
                    result = ResultTuple.CreateFailTuple("Cannot connect: Port stream types do not match");
                }
            }
            return result;
        }
        /// <summary>
        /// Single passes only while NumberOfConnections is 0: for example, 0 passes and 1 fails.
        /// Multiple always passes, and Unknown fails. Any other value, such as Dual, reaches the
        /// default branch and fails in this base implementation. This check only reads
        /// NumberOfConnections, which is changed from outside through its public setter.
        /// </summary>
        private ResultTuple CanConnectBasedOnPortMultiplicity()
        {
            ResultTuple result;
            switch (PortMultiplicity)
            {
                case EnPortMultiplicity.Single:
                    result = NumberOfConnections == 0 ? ResultTuple.CreateOkTuple() : ResultTuple.CreateFailTuple("Only one connection is allowed");
                    break;
                case EnPortMultiplicity.Unknown:
                    result = ResultTuple.CreateFailTuple("Connection not allowed. Port is not initialized");
                    break;
                case EnPortMultiplicity.Multiple:
                    result = ResultTuple.CreateOkTuple();
                    break;
                default:
                    result = ResultTuple.CreateFailTuple("Connection not allowed.");
                    break;
            }
            return result;
        }
        #endregion public methods
    }
}
