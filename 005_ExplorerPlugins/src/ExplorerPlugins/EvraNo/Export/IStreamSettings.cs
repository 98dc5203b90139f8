/*
 * Supplies a stream's selected channels, overall or for the selected array, its GUID, and names
 * and entity IDs per hardware ID.
 */
using System;
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export {
    internal interface IStreamSettings {
        List<int> GetSelectedChannelIDs();

        List<int> GetSelectedChannelIDsForSelectedArray();

        string GetNameForElectrodeHardwareID(int id);

        Guid GetStreamGuid();

        int GetEntityIDForHardwareID(int id);
    }
}
