/*
 * Collects the outcome of loading an experiment file. Instruments, connections and sync
 * connections are each split into loaded and failed lists, with a message per failure. It also
 * carries the diagram settings, an overall failure flag and reason, and a version notice. The
 * constructor creates every list and the diagram settings empty, so even a failed load gives
 * callers usable empty collections rather than nulls.
 */
using CaldaNor;
using NorneMex.Core.ExtensionDefinitions;
using NorneMex.Core.Instruments.Accessories;
using NorneMex.Core.Instruments.Contracts;
using System;
using System.Collections.Generic;
using GalteLio.InstrumentManagement;

namespace GalteLio.Persistance
{
    public class LoadResult
    {
        public List<Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>> LoadedInstruments { get; set; }
        public List<Tuple<string, IBranelorExtensionMetadata, ISolnenorSuiteInstrument>> FailedInstruments { get; set; }
        public List<Connection> LoadedConnections { get; set; }
        public List<SyncConnection> LoadedSyncConnections { get; set; }
        public List<Tuple<String, Connection>> FailedConnections { get; set; }
        public List<Tuple<String, SyncConnection>> FailedSyncConnections { get; set; }
        public ExperimentDiagramSettings ExperimentDiagramSettings { get; set; }
        public bool LoadFailed { get; set; }
        public string FailReason { get; set; }
        public ResultTuple VersionTestResult { get; set; }

        public LoadResult()
        {
            LoadedInstruments = new List<Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument>>();
            FailedInstruments = new List<Tuple<string, IBranelorExtensionMetadata, ISolnenorSuiteInstrument>>();

            LoadedConnections = new List<Connection>();
            FailedConnections = new List<Tuple<String, Connection>>();

            LoadedSyncConnections = new List<SyncConnection>();
            FailedSyncConnections = new List<Tuple<String, SyncConnection>>();

            ExperimentDiagramSettings = new ExperimentDiagramSettings();
        }

        /// <summary>
        /// A null instance still records the message, with both the metadata and the instrument
        /// null. File-level exceptions from loading appear in this form.
        /// </summary>
        public void AddFailedInstrument(string errorMessage, Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentInstance)
        {
            if (instrumentInstance != null)
                FailedInstruments.Add(Tuple.Create(errorMessage, instrumentInstance.Item1, instrumentInstance.Item2));
            else
                FailedInstruments.Add(Tuple.Create(errorMessage, (IBranelorExtensionMetadata)null, (ISolnenorSuiteInstrument)null));
        }

        /// <summary>
        /// Copies both parts into a new tuple rather than storing the argument itself.
        /// </summary>
        public void AddLoadedInstrument(Tuple<IBranelorExtensionMetadata, ISolnenorSuiteInstrument> instrumentInstance)
        {
            LoadedInstruments.Add(Tuple.Create(instrumentInstance.Item1, instrumentInstance.Item2));
        }

        /// <summary>
        /// Counts only instrument failures. Connection failures and LoadFailed are not considered
        /// here.
        /// </summary>
        public bool HasFailedInstruments()
        {
            return FailedInstruments.Count > 0;
        }

        public void AddLoadedConnection(Connection conn)
        {
            LoadedConnections.Add(conn);
        }

        public void AddFailedConnections(string message, Connection conn)
        {
            FailedConnections.Add(Tuple.Create(message, conn));
        }

        public void AddLoadedSyncConnection(SyncConnection conn)
        {
            LoadedSyncConnections.Add(conn);
        }

        public void AddFailedSyncConnections(string message, SyncConnection conn)
        {
            FailedSyncConnections.Add(Tuple.Create(message, conn));
        }
    }
}
