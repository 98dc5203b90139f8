/*
 * Data packet whose body is a 4-byte DataID followed by a payload running to the end of the array.
 * The constructors mirror the other packets: a new Data header for sending, or a parsed header for
 * receiving.
 */
using Branelor.ProcessCommunication.Utils;
using System;
using System.Collections.Generic;

namespace Branelor.ProcessCommunication.Streams
{
    internal class DataPacket : Packet
    {
        public int DataID { get; set; }
        public byte[] Payload { get; set; }

        public DataPacket()
        {
            PacketHeader = new PacketHeader();
            PacketHeader.PacketType = enPacketType.Data;
        }
        public DataPacket(PacketHeader header)
        {
            if (header.PacketType != enPacketType.Data)
            {
                throw new ArgumentException("Wrong header type");
            }

            PacketHeader = header;
        }

        protected override List<byte> BodyToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(ByteConverter.IntToArray(DataID));
            // Payload must be non-null, because List.AddRange throws on null.
            bytes.AddRange(Payload);
            return bytes;
        }

        public override void FromArray(byte[] array, ref int offset)
        {
            DataID = ByteConverter.ArrayToInt(array, ref offset);
            // The payload takes all remaining bytes, possibly zero, and offset is set to the array
            // end.
            Payload = new byte[array.Length - offset];
            Array.Copy(array, offset, Payload, 0, Payload.Length);
            offset = array.Length;
        }
    }
}
