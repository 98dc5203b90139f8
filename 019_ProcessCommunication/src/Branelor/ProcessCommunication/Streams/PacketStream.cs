/*
 * Frames packets on a byte stream as a fixed 8-byte header, holding the packet type and body
 * length, followed by the body. Reading fills the header first and lets PacketFactory create the
 * matching packet from it. It then reads the body in pieces no larger than MaxPacketSize and hands
 * the body to the packet's FromArray. End of stream, a negative length or an observed cancellation
 * returns null. Writing serializes the packet, which fills in the header length, and sends it in
 * MaxPacketSize slices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication.Streams
{
    internal sealed class PacketHeader
    {
        /// <summary>
        /// FromArray reads type then length in this order, so the two ToArray pieces must together
        /// fill exactly this many bytes.
        /// </summary>
        public const int BaseHeaderSize = 8;

        public Packet.enPacketType PacketType { get; set; }

        public int DataBlockSize { get; set; }


        public byte[] ToArray()
        {
            List<byte> l = new List<byte>();
            l.AddRange(ByteConverter.EnumToArray(this.PacketType));
            l.AddRange(ByteConverter.IntToArray(this.DataBlockSize));
            return l.ToArray();
        }

        public void FromArray(byte[] array)
        {
            int offset = 0;
            this.FromArray(array, ref offset);
        }
        public void FromArray(byte[] array, ref int offset)
        {
            this.PacketType = ByteConverter.ArrayToEnum<Packet.enPacketType>(array, ref offset);
            this.DataBlockSize = ByteConverter.ArrayToInt(array, ref offset);
        }
    }

    /// <summary>
    /// Represents a stream between a client and a server.
    /// </summary>
    internal class PacketStream : IDisposable
    {
        private Stream ioStream;
        private bool disposed = false;


        /// <summary>
        /// Used only as the size of individual reads and writes, not as a limit on the body length,
        /// which comes from the header.
        /// </summary>
        public int MaxPacketSize { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="ioStream"></param>
        public PacketStream(Stream ioStream)
        {
            this.ioStream = ioStream;
            this.MaxPacketSize = 65536;
        }


        /// <summary>
        /// Read of a packet from the Pipe
        /// </summary>
        public Packet ReadPacket()
        {
            byte[] dataBlock = new byte[PacketHeader.BaseHeaderSize];
            int headerBytesRead = 0;
            int numBytesRead;
            do
            {
                // Read may return fewer bytes than asked, so the loop asks for the rest of the
                // header; a return of 0 means end of stream.
                numBytesRead = ioStream.Read(dataBlock, headerBytesRead, PacketHeader.BaseHeaderSize - headerBytesRead);
                headerBytesRead += numBytesRead;
            } while (numBytesRead > 0 && headerBytesRead < PacketHeader.BaseHeaderSize);
            if (numBytesRead == 0)
            {
                return null;
            }

            PacketHeader hdr = new PacketHeader();
            hdr.FromArray(dataBlock);
            Packet result = PacketFactory.CreateNew(hdr);

            // A negative length cannot be allocated, so the packet is discarded.
            if (hdr.DataBlockSize < 0)
            {
                return null;
            }

            dataBlock = new byte[hdr.DataBlockSize];
            int totalBytesReaded = 0;
            do
            {
                // Example: a 150000-byte body with the default 65536 asks for 65536, 65536 and
                // then 18928 bytes when each read is filled; shorter reads just leave more for
                // later requests.
                int bytesReaded = Math.Min(this.MaxPacketSize, hdr.DataBlockSize - totalBytesReaded);
                byte[] localBlock = new byte[bytesReaded];
                numBytesRead = ioStream.Read(localBlock, 0, bytesReaded);

                // A zero read before the body is complete means the stream ended mid-packet; the
                // other checks keep BlockCopy inside dataBlock.
                if (numBytesRead == 0 || numBytesRead > localBlock.Length || dataBlock.Length < totalBytesReaded + numBytesRead)
                {
                    return null;
                }

                Buffer.BlockCopy(localBlock, 0, dataBlock, totalBytesReaded, numBytesRead);
                totalBytesReaded += numBytesRead;

            } while (totalBytesReaded < hdr.DataBlockSize);

            // Only the body, without the header, is passed to the packet, which parses it from
            // offset 0.
            result.FromArray(dataBlock);
            return result;
        }

        /// <summary>
        /// Mirrors ReadPacket, and also returns null once the token is seen as cancelled after any
        /// read.
        /// </summary>
        public async Task<Packet> ReadPacketAsync(CancellationToken token)
        {
            byte[] dataBlock = new byte[PacketHeader.BaseHeaderSize];
            int headerBytesRead = 0;
            int numBytesRead;
            do
            {
                numBytesRead = await ioStream.ReadAsync(dataBlock, headerBytesRead, PacketHeader.BaseHeaderSize - headerBytesRead, token);
                headerBytesRead += numBytesRead;
            } while (numBytesRead > 0 && headerBytesRead < PacketHeader.BaseHeaderSize && !token.IsCancellationRequested);

            if (token.IsCancellationRequested || numBytesRead == 0)
            {
                return null;
            }

            PacketHeader hdr = new PacketHeader();
            hdr.FromArray(dataBlock);
            Packet packet = PacketFactory.CreateNew(hdr);

            if (hdr.DataBlockSize < 0)
            {
                return null;
            }

            dataBlock = new byte[hdr.DataBlockSize];
            int totalBytesRead = 0;
            do
            {
                int bytesRead = Math.Min(this.MaxPacketSize, hdr.DataBlockSize - totalBytesRead);
                byte[] localBlock = new byte[bytesRead];
                numBytesRead = await ioStream.ReadAsync(localBlock, 0, bytesRead, token);

                if (token.IsCancellationRequested)
                {
                    return null;
                }

                if (numBytesRead == 0 || numBytesRead > localBlock.Length || dataBlock.Length < totalBytesRead + numBytesRead)
                {
                    return null;
                }

                Buffer.BlockCopy(localBlock, 0, dataBlock, totalBytesRead, numBytesRead);
                totalBytesRead += numBytesRead;
            }
            while (totalBytesRead < hdr.DataBlockSize);
            packet.FromArray(dataBlock);
            return packet;
        }

        /// <summary>
        /// Writes a packet into the Pipe
        /// </summary>
        /// <param name="packet"></param>
        public void WritePacket(Packet packet)
        {
            // ToArray recomputes DataBlockSize from the body, so the header matches the bytes
            // written.
            byte[] array = packet.ToArray();
            // Example: a 70000-byte array goes out as 65536 then 4464 bytes. If the stream stops
            // being writable, the loop ends and the rest is not sent, without an error.
            for (int start = 0; start < array.Length; start += this.MaxPacketSize)
            {
                int size = Math.Min(array.Length - start, this.MaxPacketSize);
                if (ioStream.CanWrite == false)
                    break;
                ioStream.Write(array, start, size);
            }
        }

        /// <summary>
        /// Same slicing as WritePacket, also stopping after a write once cancellation is requested.
        /// </summary>
        public async Task WritePacketAsync(Packet packet, CancellationToken token)
        {
            byte[] array = packet.ToArray();
            for (int start = 0; start < array.Length; start += this.MaxPacketSize)
            {
                int size = Math.Min(array.Length - start, this.MaxPacketSize);
                if (ioStream.CanWrite == false)
                {
                    break;
                }

                await ioStream.WriteAsync(array, start, size, token);

                if (token.IsCancellationRequested)
                {
                    break;
                }
            }
        }


        /// <summary>
        /// Close only affects the underlying stream and leaves the disposed flag unset, so a later
        /// Dispose still disposes it.
        /// </summary>
        public void Close()
        {
            ioStream?.Close();
        }

        /// <summary>
        /// IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!disposed)
            {
                disposed = true;
                ioStream?.Dispose();
            }
        }
    }
}
