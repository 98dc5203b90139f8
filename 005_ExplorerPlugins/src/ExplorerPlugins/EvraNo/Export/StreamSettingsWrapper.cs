/*
 * Adapts a StreamSettings object to the IStreamSettings interface by passing each query to its
 * channel state map, electrode layout, stream ID or info stream. Channel queries filter the
 * selected hardware IDs, and entity queries search the info stream's entities for one whose source
 * channels contain a given hardware ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;
using NorneMex.Core.Streams;

namespace ExplorerPlugins.EvraNo.Export
{
    /// <summary>
    /// Wraps a NorneMex.Core.Streams.StreamSetting class.
    /// Implements IStreamSettings for limited access.
    /// </summary>
    internal class StreamSettingsWrapper : IStreamSettings
    {
        /// <summary>
        /// The wrapped stream settings class.
        /// </summary>
        private readonly StreamSettings settings;

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="streamSettings"></param>
        public StreamSettingsWrapper(StreamSettings streamSettings)
        {
            settings = streamSettings;
        }

        /// <inheritdoc />
        public List<int> GetSelectedChannelIDs()
        {
            return settings.ChannelStateMap.GetSelectedChannelIDs();
        }

        /// <inheritdoc />
        public List<int> GetSelectedChannelIDsForSelectedArray()
        {
            List<int> result = new List<int>();

            // Keeps only selected channels whose hardware ID maps to the array at
            // SelectedArrayIndex, in the order GetSelectedChannelIDs returns them; for example,
            // with 3 on array 0, 7 on array 1 and index 1, selected [3, 7] gives [7].
            foreach (int id in settings.ChannelStateMap.GetSelectedChannelIDs())
            {
                int arrayIndex = settings.MeaLayout.GetArrayFromHardwareID(id);

                if (arrayIndex == settings.SelectedArrayIndex)
                {
                    result.Add(id);
                }
            }

            return result;
        }

        /// <inheritdoc />
        public string GetNameForElectrodeHardwareID(int id)
        {
            return settings.MeaLayout.GetElectrodeFromHardwareID(id).Name;
        }

        /// <inheritdoc />
        public Guid GetStreamGuid()
        {
            return settings.StreamID.Guid;
        }

        /// <inheritdoc />
        public int GetEntityIDForHardwareID(int id)
        {
            // For timestamp and snippet streams, the first entity whose SourceChannels contain the
            // hardware ID supplies the entity ID.
            if (settings.InfoStream.StreamType == enStreamType.TimeStamp)
            {
                // Determine the entity ID of the time stamp stream.

                var entityWithChannel = ((InfoStreamTimeStamp)settings.InfoStream).Entities.GetItems()
                    .FirstOrDefault(x => x.Value.SourceChannels.ContainsKey(id));

                // FirstOrDefault yields the default pair when no entity matches, so inequality to
                // that default means an entity was found.
                if (!entityWithChannel.Equals(default(KeyValuePair<int, InfoTimeStamp>)))
                {
                    return entityWithChannel.Key;
                }
            }
            else if (settings.InfoStream.StreamType == enStreamType.SnippetStream)
            {
                // Determine the actual entity ID of this cutout stream.
                var entityWithChannel = ((InfoStreamSegment)settings.InfoStream).Entities.GetItems()
                    .FirstOrDefault(x => x.Value.SourceChannels.ContainsKey(id));

                if (!entityWithChannel.Equals(default(KeyValuePair<int, InfoSegment>)))
                {
                    return entityWithChannel.Key;
                }
            }

            // For other stream types, or when no entity lists the channel, the hardware ID is
            // returned unchanged as the entity ID.
            return id;
        }
    }
}
