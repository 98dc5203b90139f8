/*
 * Describes a data stream by name and Guid; equality compares only the Guid, and ToString returns
 * the stream name.
 */
namespace ExplorerPlugins.ValreMex
{
    using System;

    public class DataStreamInfo : IEquatable<DataStreamInfo>
    {
        public string StreamName { get; set; }

        public Guid Guid { get; set; }

        public bool Equals(DataStreamInfo other)
        {
            return this.Guid == other.Guid;
        }

        public override string ToString()
        {
            return this.StreamName;
        }
    }
}
