/*
 * Maps packet types onto the four packet classes. One overload builds an empty packet from a type
 * for sending; the other wraps an already parsed header. FromArray parses a header at the given
 * offset, chooses the class from its type, and lets that class read its body from where the header
 * ended.
 */
using System;

namespace Branelor.ProcessCommunication.Streams
{
    internal static class PacketFactory
    {
        public static Packet CreateNew(Packet.enPacketType type)
        {
            switch (type)
            {
                case Packet.enPacketType.Handshake:
                    return new HandshakePacket();
                case Packet.enPacketType.Data:
                    return new DataPacket();
                case Packet.enPacketType.Command:
                    return new CommandPacket();
                case Packet.enPacketType.Error:
                    return new ErrorPacket();
                default:
                    // An enum value outside the four handled types throws instead of returning
                    // null.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        public static Packet CreateNew(PacketHeader header)
        {
            switch (header.PacketType)
            {
                case Packet.enPacketType.Handshake:
                    return new HandshakePacket(header);
                case Packet.enPacketType.Data:
                    return new DataPacket(header);
                case Packet.enPacketType.Command:
                    return new CommandPacket(header);
                case Packet.enPacketType.Error:
                    return new ErrorPacket(header);
                default:
                    throw new ArgumentOutOfRangeException("PacketType", header.PacketType, null);
            }
        }

        /// <summary>
        /// Offset must point at a header. Afterwards it lies past the body, which for command and
        /// data packets means the array end.
        /// </summary>
        public static Packet FromArray(byte[] array, ref int offset)
        {
            var header = new PacketHeader();
            // Parsing the header advances offset, so the body read that follows starts right after
            // it.
            header.FromArray(array, ref offset);
            var packet = CreateNew(header);
            packet.FromArray(array, ref offset);
            return packet;
        }

    }
}
