/*
 * Handshake packet carrying an accept flag, the protocol name and version, and the software and
 * host names. There are no field tags, so BodyToBytes and FromArray must use the same field order.
 * A header constructor is used for received packets and a fresh Handshake header for new ones.
 */
using Branelor.ProcessCommunication.Utils;
using System;
using System.Collections.Generic;

namespace Branelor.ProcessCommunication.Streams
{
    internal class HandshakePacket : Packet
    {
        public string ProtocolName { get; set; }
        public int ProtocolVersion { get; set; }
        public string SoftwareName { get; set; }
        public string HostName { get; set; }
        public bool AcceptConnection { get; set; }


        public HandshakePacket()
        {
            PacketHeader = new PacketHeader();
            PacketHeader.PacketType = enPacketType.Handshake;
        }

        public HandshakePacket(PacketHeader header)
        {
            if (header.PacketType != enPacketType.Handshake)
            {
                throw new ArgumentException("Wrong header type");
            }

            PacketHeader = header;
        }

        protected override List<byte> BodyToBytes()
        {
            var bytes = new List<byte>();
            // The layout is 1 flag byte, a prefixed string, a 4-byte version, then two prefixed
            // strings. For example, true, "P", version 1 and two empty names give 1+(4+2)+4+4+4 =
            // 19 bytes.
            bytes.AddRange(ByteConverter.BoolToArray(AcceptConnection));
            bytes.AddRange(ByteConverter.StringToArray(ProtocolName));
            bytes.AddRange(ByteConverter.IntToArray(ProtocolVersion));
            bytes.AddRange(ByteConverter.StringToArray(SoftwareName));
            bytes.AddRange(ByteConverter.StringToArray(HostName));
            return bytes;
        }

        public override void FromArray(byte[] array, ref int offset)
        {
            // Each reader advances offset, so reordering these lines would misread every field
            // after the change.
            AcceptConnection = ByteConverter.ArrayToBool(array, ref offset);
            ProtocolName = ByteConverter.ArrayToString(array, ref offset);
            ProtocolVersion = ByteConverter.ArrayToInt(array, ref offset);
            SoftwareName = ByteConverter.ArrayToString(array, ref offset);
            HostName = ByteConverter.ArrayToString(array, ref offset);
        }
    }
}
