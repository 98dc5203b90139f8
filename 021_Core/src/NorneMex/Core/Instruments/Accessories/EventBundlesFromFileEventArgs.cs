using System;
using System.Collections.Generic;

namespace NorneMex.Core.Instruments.Accessories
{
    /// <summary>
    /// Carries every bundle read from one file. The list is held by reference, not copied.
    /// </summary>
    public class EventBundlesFromFileEventArgs
    {
        /// <summary>
        /// Path to the Epy file where events are coming from
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// File Guid
        /// </summary>
        public Guid FileGuid { get; }

        /// <summary>
        /// Contains a list of <see cref="EventBundle"/>
        /// </summary>
        public List<EventBundle> Events { get; }

        public EventBundlesFromFileEventArgs(string filePath, Guid fileGuid, List<EventBundle> events)
        {
            FilePath = filePath;
            FileGuid = fileGuid;
            Events = events;
        }
    }
}
