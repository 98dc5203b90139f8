/*
 * Exception with no message, signalling that a channel was not found.
 */
using System;

namespace ExplorerPlugins.Common.ExplorationCache
{
    public class ChannelNotFoundException : Exception
    {
        public ChannelNotFoundException()
        {
        }
    }
}
