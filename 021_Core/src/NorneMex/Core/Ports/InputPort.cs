using Branelor.DeviceTools;
using NorneMex.Core.Instruments.Contracts;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Each in port type decides how it connects and disconnects. Disconnecting is given only the
    /// out port's ID, not the port itself.
    /// </summary>
    public abstract class InputPort : Port
    {
        /// <summary>
        /// Called when we connect to a port and the The output instrument doesn't get the handshake from the In Instrument.
        /// </summary>
        /// <param name="inInstrument">The instrument which has the input port.</param>
        /// <param name="outPort">The output port.</param>
        public abstract void HandleConnectToOutPort(ISolnenorSuiteInstrument inInstrument, DataOutPort outPort, bool isFromDeserialize, DeviceID deviceID);

        public abstract void HandleDisconnectFromOutPort(PortID outPortID);
    }
}
