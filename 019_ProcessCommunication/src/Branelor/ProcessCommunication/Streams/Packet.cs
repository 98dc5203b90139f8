using System.Collections.Generic;
using System.Linq;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication.Streams
{
    /// <summary>
    /// Packet class.
    /// </summary>
    internal abstract class Packet
    {
        #region Enums

        /// <summary>
        /// Enumeration for packet types.
        /// </summary>
        public enum enPacketType
        {
            /// <summary>
            /// Undefined is -1 and the real types run from 1 to 4, so the value 0 has no name.
            /// </summary>
            Undefined = -1,

            /// <summary>
            /// Handshake packet (used when connecting to server.
            /// </summary>
            Handshake = 1,

            /// <summary>
            /// Data packet (normal communication).
            /// </summary>
            Data = 2,

            /// <summary>
            /// Command (request that an event is raised in the other process).
            /// </summary>
            Command = 3,

            /// <summary>
            /// Error packet.
            /// </summary>
            Error = 4,
        };
        #endregion Enums

        internal PacketHeader PacketHeader { get; set; }

        public Packet.enPacketType PacketType
        {
            get
            {
                return PacketHeader.PacketType;
            }
        }

        /// <summary>
        /// The body is serialized first because the header must carry its size. DataBlockSize is
        /// set before the header bytes are taken; swapping the order would write a stale size.
        /// </summary>
        public virtual byte[] ToArray()
        {
            List<byte> body = BodyToBytes();
            this.PacketHeader.DataBlockSize = body.Count;

            List<byte> l = new List<byte>();
            l.AddRange(PacketHeader.ToArray());
            l.AddRange(body);
            return l.ToArray();
        }

        /// <summary>
        /// Reads from the start of the array. The abstract overload takes the offset by ref so a
        /// caller can start elsewhere in a larger buffer.
        /// </summary>
        public void FromArray(byte[] array)
        {
            int offset = 0;
            FromArray(array, ref offset);
        }

        protected abstract List<byte> BodyToBytes();
        public abstract void FromArray(byte[] array, ref int offset);


    }
}
