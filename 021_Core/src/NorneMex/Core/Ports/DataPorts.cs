using CaldaNor;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using NorneMex.Core.Streams;
using System.Collections.Generic;
using System.Linq;
using static NorneMex.Core.Ports.Port;

namespace NorneMex.Core.Ports
{
    /// <summary>
    /// Keeps all of an instrument's data ports, in and out, in one list in insertion order. Lookups
    /// tell them apart by runtime type, so the first match added wins.
    /// </summary>
    public class DataPorts
    {
        #region Data Members

        List<Port> ports;

        #endregion Data Members

        #region Constructors

        public DataPorts()
        {
            ports = new List<Port>();
        }

        #endregion Constructors

        #region Public methods
        /// <summary>
        /// Add an outport to a instrument's ports
        /// </summary>
        /// <param name="parentInstrument">The instrument instance</param>
        /// <param name="multiplicity">Indicates if we can have more than one connection against this port</param>
        /// <param name="streamSettings">The stream setting which this port will handle</param>
        public void AddOutPort(ISolnenorSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            // The out port's ID takes its stream type and specific type from the stream settings.
            // The port also keeps the settings themselves.
            DataOutPort port = new DataOutPort(new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, EnPortType.Output), multiplicity, streamSettings);
            this.ports.Add(port);
        }

        /// <summary>
        /// Add an In port to the instrument's ports
        /// </summary>
        /// <param name="parentInstrument">the instrument instance</param>
        /// <param name="multiplicity">Indicates if we can have more than one connection against this port</param>
        /// <param name="streamSettings">The stream setting which this port will handle</param>
        public void AddInPort(ISolnenorSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, StreamSettings streamSettings)
        {
            // Only the ID is built from the settings here. Unlike the out port, the in port is not
            // given the settings object.
            DataInPort port = new DataInPort(new PortID(parentInstrument, streamSettings.StreamID.StreamType, streamSettings.StreamID.SpecificType, EnPortType.Input), multiplicity);
            this.ports.Add(port);
        }

        /// <summary>
        /// Add a continuous data In port which handles the following PortIDs: 
        /// GenericContinuous (single port) or CombinedTimestampsAndSegments (dual ports)
        /// </summary>
        /// <param name="parentInstrument">the instrument instance</param>
        /// <param name="multiplicity">Indicates if we can have more than one connection against this port</param>
        /// <param name="allStreamSettings">The stream setting which this port will handle</param>
        public void AddContinuousDataInPort(ISolnenorSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, List<StreamSettings> allStreamSettings)
        {
            // Dual multiplicity gives one port with a CombinedTimestampsAndSegments ID, and any
            // other multiplicity gives GenericContinuous. Both use DontCare as the specific type,
            // so the stream settings list does not shape the ID.
            if (multiplicity == EnPortMultiplicity.Dual)
            {
                MultiDataInPort multiDataPort = new MultiDataInPort(new PortID(parentInstrument, EnStreamType.CombinedTimestampsAndSegments, EnStreamSpecificType.DontCare, EnPortType.Input), multiplicity);
                this.ports.Add(multiDataPort);
            }
            else
            {
                MultiDataInPort multiDataPort = new MultiDataInPort(new PortID(parentInstrument, EnStreamType.GenericContinuous, EnStreamSpecificType.DontCare, EnPortType.Input), multiplicity);
                this.ports.Add(multiDataPort);
            }
        }

        /// <summary>
        /// Add a triggered data In port which handles following PortIDs: GenericTriggered (single port)
        /// </summary>
        /// <param name="parentInstrument">the instrument instance</param>
        /// <param name="multiplicity">Indicates if we can have more than one connection against this port</param>
        /// <param name="allStreamSettings">The stream setting which this port will handle</param>
        public void AddTriggeredDataInPort(ISolnenorSuiteInstrument parentInstrument, EnPortMultiplicity multiplicity, List<StreamSettings> allStreamSettings)
        {
            // The ID is always GenericTriggered with DontCare, whatever multiplicity is given.
            TriggeredDataInPort port = new TriggeredDataInPort(new PortID(parentInstrument, EnStreamType.GenericTriggered, EnStreamSpecificType.DontCare, EnPortType.Input), multiplicity);
            this.ports.Add(port);
        }

        /// <summary>
        /// Removes an out port by its id from the instrument ports
        /// </summary>
        /// <param name="portToRemove">the port instance which will be removed </param>
        public void RemoveOutPort(Port portToRemove)
        {
            // The match is remembered and removed only after the loop, because removing from a
            // List during foreach throws. Any port kind with a matching ID is removed, not just
            // out ports. If several match, the last one is removed; if none match, nothing
            // changes.
            Port outPortToRemove = null;
            foreach (var port in ports)
            {
                if (port.ID == portToRemove.ID)
                {
                    outPortToRemove = port;
                }
            }
            if (outPortToRemove != null)
            {
                ports.Remove(outPortToRemove);
            }
        }

        /// <summary>
        /// Finds out port that match a specific port stream type and returns null if it couldn't find.
        /// </summary>
        /// <param name="portStreamType">stream type of the port to find</param> 
        /// <returns>the port if found, null if not</returns>
        public DataOutPort FindOutPort(EnStreamType portStreamType)
        {
            Port foundPort;
            // A GenericContinuous request returns the first out port of any stream type. Other
            // stream types must match exactly.
            switch (portStreamType)
            {
                case EnStreamType.GenericContinuous:
                    foundPort = ports.Find(a => (a is DataOutPort));
                    break;
                default:
                    foundPort = ports.Find(a => (a is DataOutPort && a.ID.StreamType == portStreamType));
                    break;
            }
			if (foundPort != null)
				return (DataOutPort)foundPort;
			return null;
        }

        /// <summary>
        /// Finds out port that match a specific port stream type and specific stream type and returns null if it couldn't find.
        /// </summary>
        /// <param name="portStreamType">stream type of the port to find</param> 
        /// <param name="portStreamSpecificType">specific port type of the port to find</param>
        /// <returns>The port if found. Null if not.</returns>
        public DataOutPort FindOutPort(EnStreamType portStreamType, EnStreamSpecificType portStreamSpecificType)
        {
            Port foundPort;
            // A GenericContinuous request ignores both the stream type and the specific type and
            // returns the first out port. Otherwise both must match.
            switch (portStreamType)
            {
                case EnStreamType.GenericContinuous:
                    foundPort = ports.Find(a => (a is DataOutPort));
                    break;
                default:
                    foundPort = ports.Find(a => (a is DataOutPort && a.ID.StreamType == portStreamType && a.ID.StreamSpecificType == portStreamSpecificType));
                    break;
            }
			if (foundPort != null)
				return (DataOutPort)foundPort;
			return null;
		}

        /// <summary>
        /// Looks for a In port by the a specified port stream type. Null if not found.
        /// </summary>
        /// <param name="portStreamType">the port stream type</param>
        /// <returns>the port which match the port stream type</returns>
        public DataInPort FindInPort(EnStreamType portStreamType)
        {
            // Lookup order: a MultiDataInPort is returned first, then a TriggeredDataInPort, and
            // only then a port matching the stream type. While either of the first two exists, the
            // argument is ignored. Returns null when there are no in ports.
            List<Port> portFound = ports.FindAll(a => (a is DataInPort));
            if (portFound.Count > 0)
            {
                if (portFound.Find(a => a is MultiDataInPort) != null)
                    return (DataInPort)portFound.Find(a => (a is MultiDataInPort));
                if (portFound.Find(a => a is TriggeredDataInPort) != null)
                    return (DataInPort)portFound.Find(a => a is TriggeredDataInPort);
                // Can still return null when in ports exist but none has this stream type.
                return (DataInPort)ports.Find(a => (a is DataInPort && a.ID.StreamType == portStreamType));
            }
            return null;
        }

        /// <summary>
        /// Same priority as the single-argument overload, but the final match also requires the
        /// specific type.
        /// </summary>
        public DataInPort FindInPort(EnStreamType portStreamType, EnStreamSpecificType portStreamSpecificType)
        {
            List<Port> portFound = ports.FindAll(a => (a is DataInPort));
            if (portFound.Count > 0)
            {
                if (portFound.Find(a => a is MultiDataInPort) != null)
                    return (DataInPort)portFound.Find(a => (a is MultiDataInPort));
                if (portFound.Find(a => a is TriggeredDataInPort) != null)
                    return (DataInPort)portFound.Find(a => (a is TriggeredDataInPort));
                return (DataInPort)ports.Find(a => (a is DataInPort && a.ID.StreamType == portStreamType && a.ID.StreamSpecificType == portStreamSpecificType));
            }
            return null;
        }

        /// <summary>
        /// Returns a port only when the instrument has exactly one in port and it is triggered. No
        /// in ports, or more than one, gives null.
        /// </summary>
        public DataInPort FindTriggeredDataInPort()
        {
            var dataInPorts = ports.FindAll(x => x is DataInPort);
            if (dataInPorts.Count == 1 && dataInPorts[0] is TriggeredDataInPort)
            {
                return (DataInPort)dataInPorts[0];
            }
            return null;
        }

        /// <summary>
        /// Lists every out port of the given stream type, not just the first.
        /// </summary>
        private List<Port> GetPortByPortStreamType(EnStreamType portStreamType)
        {
            return ports.FindAll(a => (a is DataOutPort && a.ID.StreamType == portStreamType));
        }

        /// <summary>
        /// Builds a new list on each call, in insertion order. Adding to or removing from it does
        /// not change this instance's ports.
        /// </summary>
        public List<DataInPort> GetDataInPorts()
        {
            List<DataInPort> dataInPorts = new List<DataInPort>();
            foreach (Port port in ports)
            {
                if (port is DataInPort)
                {
                    dataInPorts.Add(port as DataInPort);
                }
            }
            return dataInPorts;
        }

        /// <summary>
        /// Builds a new list on each call, in insertion order. Changes to it do not affect the
        /// stored ports.
        /// </summary>
        public List<DataOutPort> GetDataOutPorts()
        {
            List<DataOutPort> dataOutPorts = new List<DataOutPort>();
            foreach (Port port in ports)
            {
                if (port is DataOutPort)
                {
                    dataOutPorts.Add(port as DataOutPort);
                }
            }
            return dataOutPorts;
        }
        #endregion Public methods
    }
}
