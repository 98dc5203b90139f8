/*
 * Command packet whose body is a length-prefixed command name followed by raw parameter bytes
 * running to the end of the array. The parameterless constructor builds a fresh Command header for
 * sending. The header constructor takes an already parsed header, and FromArray then reads the
 * rest of the body.
 */
using Branelor.ProcessCommunication.Utils;
using System;
using System.Collections.Generic;

namespace Branelor.ProcessCommunication.Streams
{
    internal class CommandPacket : Packet
    {
        public string Command { get; set; }
        public byte[] Parameters { get; set; }

        public CommandPacket()
        {
            PacketHeader = new PacketHeader();
            PacketHeader.PacketType = enPacketType.Command;
        }

        public CommandPacket(PacketHeader header)
        {
            // Rejects a header of another type, since its body would not match this layout.
            if (header.PacketType != enPacketType.Command)
            {
                throw new ArgumentException("Wrong header type");
            }

            PacketHeader = header;
        }

        protected override List<byte> BodyToBytes()
        {
            var bytes = new List<byte>();
            bytes.AddRange(ByteConverter.StringToArray(Command));
            // With null parameters the body is only the name, for example 4 length bytes plus 2
            // bytes per character.
            if (Parameters != null)
            {
                bytes.AddRange(Parameters);
            }
            return bytes;
        }

        public override void FromArray(byte[] array, ref int offset)
        {
            Command = ByteConverter.ArrayToString(array, ref offset);
            // Parameters have no length prefix, so every remaining byte is taken and offset jumps
            // to the end. If nothing remains, Parameters keeps its current value.
            if (offset < array.Length)
            {
                Parameters = new byte[array.Length - offset];
                Array.Copy(array, offset, Parameters, 0, Parameters.Length);
                offset = array.Length;
            }
        }
    }
}
