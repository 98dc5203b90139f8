using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GalteLio.InstrumentManagement
{
    /// <summary>
    /// The data and sync connections between the instruments of an experiment
    /// </summary>
    public class Connections
    {
        /// <summary>
        /// Version of the serialized connections, written to the experiment setup
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// Insertion order is kept, and the XML elements are written in this order.
        /// </summary>
        public List<Connection> ConnectionList { get; private set; }

        public List<SyncConnection> SyncConnectionList { get; private set; }

        public Connections()
        {
            // Passed to the recorder's experiment XML through
            // InstrumentControl.GetConnectionsVersion.
            Version = 1;
            ConnectionList = new List<Connection>();
            SyncConnectionList = new List<SyncConnection>();
        }

        /// <summary>
        /// Adds the connection unconditionally. InstrumentControl.ConnectPorts runs LoopDetected
        /// and the port compatibility check before calling this.
        /// </summary>
        public void AddConnection(ISolnenorSuiteInstrument outInstrument, DataOutPort dataOut, ISolnenorSuiteInstrument inInstrument, InputPort dataIn, bool isHidden)
        {
            ConnectionList.Add(new Connection(outInstrument.ID, dataOut.ID, inInstrument.ID, dataIn.ID, isHidden));
        }

        public void AddSyncPortConnection(ISolnenorSuiteInstrument outInstrument, SyncPort syncOut, ISolnenorSuiteInstrument inInstrument, SyncPort syncIn, bool isHidden)
        {
            SyncConnectionList.Add(new SyncConnection(outInstrument.ID, syncOut.SyncPortID, inInstrument.ID, syncIn.SyncPortID, isHidden));
        }

        /// <summary>
        /// Adds a connection that was loaded from an experiment setup
        /// </summary>
        public void AddExistingConnection(Connection connection)
        {
            ConnectionList.Add(connection);
        }

        /// <summary>
        /// Adds a sync connection that was loaded from an experiment setup
        /// </summary>
        public void AddExistingSyncConnection(SyncConnection connection)
        {
            SyncConnectionList.Add(connection);
        }

        public void RemoveConnection(Connection connection)
        {
            // Matching uses Connection.Equals, so the first equal connection is removed even if it
            // is a different object. An absent connection is ignored.
            ConnectionList.Remove(connection);
        }

        public void RemoveSyncConnection(SyncConnection connection)
        {
            SyncConnectionList.Remove(connection);
        }

        /// <summary>
        /// All data connections from or to the instrument
        /// </summary>
        public List<Connection> GetAllForInstrument(InstrumentIdentifier instrumentID)
        {
            // Returns a new list, so callers can remove from ConnectionList while iterating over
            // the result.
            return ConnectionList.Where(c => c.InInstrument.Equals(instrumentID) || c.OutInstrument.Equals(instrumentID)).ToList();
        }

        /// <summary>
        /// All sync connections from or to the instrument
        /// </summary>
        public List<SyncConnection> GetAllSyncConnectionsForInstrument(InstrumentIdentifier instrumentID)
        {
            return SyncConnectionList.Where(c => c.InInstrument.Equals(instrumentID) || c.OutInstrument.Equals(instrumentID)).ToList();
        }

        public int GetNumberOfConnections()
        {
            return ConnectionList.Count;
        }

        /// <summary>
        /// True when a data connection from outInstrument to inInstrument would close a loop,
        /// that is when data of inInstrument already reaches outInstrument (or both are the same instrument)
        /// </summary>
        public bool LoopDetected(ISolnenorSuiteInstrument outInstrument, ISolnenorSuiteInstrument inInstrument)
        {
            // Breadth-first walk over data connections starting at inInstrument. reached serves as
            // both queue and visited set, so cycles that already exist still terminate. Example:
            // with A→B and B→C in place, connecting C→A starts at A, reaches B and then C, and C
            // is the out instrument, so a loop is reported.
            var reached = new List<InstrumentIdentifier> { inInstrument.ID };
            for (int i = 0; i < reached.Count; i++)
            {
                // Also covers connecting an instrument to itself, which is caught on the first
                // element.
                if (reached[i].Equals(outInstrument.ID))
                {
                    return true;
                }

                foreach (var connection in ConnectionList)
                {
                    // Skipping instruments already reached bounds the walk by the number of
                    // instruments.
                    if (connection.OutInstrument.Equals(reached[i]) && !reached.Any(id => id.Equals(connection.InInstrument)))
                    {
                        reached.Add(connection.InInstrument);
                    }
                }
            }

            return false;
        }

        public List<XElement> GetConnectionXmlElements()
        {
            // Each connection is serialized to a string and parsed again.
            return ConnectionList.Select(c => XElement.Parse(c.GetXmlString())).ToList();
        }

        public List<XElement> GetSyncConnectionXmlElements()
        {
            return SyncConnectionList.Select(c => XElement.Parse(c.GetXmlString())).ToList();
        }
    }
}
