/*
 * Error packet whose body is an error code stored as a 4-byte integer followed by a
 * length-prefixed UTF-16 message. Reading uses the same order as writing.
 */
using Branelor.ProcessCommunication.Utils;
using System;
using System.Collections.Generic;

namespace Branelor.ProcessCommunication.Streams
{
    internal class ErrorPacket : Packet
    {
        public enErrorCode ErrorCode { get; set; }
        public string Message { get; set; }

        public ErrorPacket()
        {
            PacketHeader = new PacketHeader();
            PacketHeader.PacketType = enPacketType.Error;
        }

        public ErrorPacket(PacketHeader header)
        {
            if (header.PacketType != enPacketType.Error)
            {
                throw new ArgumentException("Wrong header type");
            }

            PacketHeader = header;
        }

        protected override List<byte> BodyToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(ByteConverter.EnumToArray(ErrorCode));
            // Message must be non-null, because encoding a null string throws
            // ArgumentNullException.
            bytes.AddRange(ByteConverter.StringToArray(Message));
            return bytes;
        }

        public override void FromArray(byte[] array, ref int offset)
        {
            ErrorCode = ByteConverter.ArrayToEnum<enErrorCode>(array, ref offset);
            // Unlike the command and data packets, offset stops right after the message rather
            // than at the array end.
            Message = ByteConverter.ArrayToString(array, ref offset);
        }
    }
}
