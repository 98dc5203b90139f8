/*
 * Holds an instrument's sync ports in one list and looks them up by direction and, optionally, by
 * channel settings. Out ports are created with Multiple multiplicity and in ports with Single, so
 * only in ports are limited to one connection by the base multiplicity check. Every lookup scans
 * the list in insertion order. Single-result lookups return the first match or null, and the
 * plural ones return a new list.
 */
using NorneMex.Core.Instruments.Contracts;
using NorneMex.Core.Streams;
using System.Collections.Generic;

namespace NorneMex.Core.Ports
{
    public class SynchronizationPorts
    {
        #region fields

        /// <summary>
        /// All the synchronization ports in the Instrument
        /// </summary>
        private List<SyncPort> SyncPorts;

        #endregion Data Members

        #region Constructors

        public SynchronizationPorts()
        {
            SyncPorts = new List<SyncPort>();
        }
        #endregion Constructors

        #region Public methods

        public void AddSyncOutPort(ISolnenorSuiteInstrument instr, SyncChannelSettings syncChannelSettings, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            // The initializer sets SyncPortType to Output after construction, so this port is
            // found by the Output lookups whatever syncPortType was passed in.
            SyncPort port = new SyncPort(new SyncPortID(instr, syncChannelType, syncPortType) { SyncPortType = SyncPort.EnSyncPortType.Output, }, EnPortMultiplicity.Multiple, syncChannelSettings);
            this.SyncPorts.Add(port);
        }

        public void AddSyncInPort(ISolnenorSuiteInstrument instr, SyncChannelSettings syncChannelSettings, SyncPort.EnSyncChannelType syncChannelType, SyncPort.EnSyncPortType syncPortType)
        {
            // Same as above, but marked Input and given Single multiplicity.
            SyncPort port = new SyncPort(new SyncPortID(instr, syncChannelType, syncPortType) { SyncPortType = SyncPort.EnSyncPortType.Input }, EnPortMultiplicity.Single, syncChannelSettings);
            this.SyncPorts.Add(port);
        }

        /// <summary>
        /// Gets the first sync out port of the instrument
        /// </summary>
        public SyncPort GetSyncOutPort()
        {
            // Returns the first Output port in insertion order; further out ports are reachable
            // only through GetSyncOutPorts or the settings overload.
            foreach (SyncPort iter in SyncPorts)
            {
                if (iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output)
                {
                    return iter;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the sync out port of the instrument with the given sync channel settings
        /// </summary>
        public SyncPort GetSyncOutPort(SyncChannelSettings syncChannelSettings)
        {
            foreach (SyncPort iter in SyncPorts)
            {
                // Matching relies on SyncChannelSettings.Equals; if two out ports have equal
                // settings, the one added first is returned.
                if (iter.SyncChannelSettings.Equals(syncChannelSettings) && iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output)
                {
                    return iter;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the first sync in port of the instrument
        /// </summary>
        public SyncPort GetSyncInPort()
        {
            foreach (SyncPort iter in SyncPorts)
            {
                if (iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input)
                {
                    return iter;
                }
            }
            return null;
        }

        public SyncPort GetSyncInPort(SyncChannelSettings syncChannelSettings)
        {
            foreach (SyncPort iter in SyncPorts)
            {
                // Mirrors the out-port lookup, restricted to Input ports.
                if (iter.SyncChannelSettings.Equals(syncChannelSettings) && iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input)
                {
                    return iter;
                }
            }
            return null;
        }
        /// <summary>
        /// A new list is filled on each call, so it reflects the ports at call time and is empty,
        /// not null, when there are none.
        /// </summary>
        public IEnumerable<SyncPort> GetSyncOutPorts()
        {
            List<SyncPort> ports = new List<SyncPort>();
            foreach (var iter in SyncPorts)
            {
                if (iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Output)
                    ports.Add(iter);
            }
            return ports;
        }

        public IEnumerable<SyncPort> GetSyncInPorts()
        {
            List<SyncPort> ports = new List<SyncPort>();
            foreach (var iter in SyncPorts)
            {
                if (iter.SyncPortID.SyncPortType == SyncPort.EnSyncPortType.Input)
                    ports.Add(iter);
            }
            return ports;
        }
        #endregion Public methods
    }
}
