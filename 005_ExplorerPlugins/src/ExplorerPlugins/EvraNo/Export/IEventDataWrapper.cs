/*
 * Exposes a named event series, its time ranges and a user-hidden flag.
 */
using System.Collections.Generic;

namespace ExplorerPlugins.EvraNo.Export {
    internal interface IEventDataWrapper {
        string Name { get; }
        bool HiddenByUser { get; }
        List<TimeRange> Events { get; }
    }
}
