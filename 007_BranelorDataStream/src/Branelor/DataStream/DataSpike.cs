/*
 * Holds one detected spike (sensor ID, timestamp, optional waveform) and converts it to and from a
 * flat byte array: 4 bytes of ID, 8 bytes of timestamp, then 8 bytes per waveform sample, all in
 * BitConverter's machine byte order. The array constructor reads exactly the layout that ToArray
 * writes. SpikePacket groups spike lists under int keys for one stream Guid and a From/To time
 * range.
 */
using System;

namespace Branelor.DataStream
{
    public class DataSpike
    {
        public int SensorID { get; set; }
        public long TimeStamp { get; set; }
        public double[] Waveform { get; set; }

        public DataSpike(int sensorID, long timeStamp)
        {
            SensorID = sensorID;
            TimeStamp = timeStamp;
        }

        public DataSpike(int sensorID, long timeStamp, double[] waveform)
        {
            SensorID = sensorID;
            TimeStamp = timeStamp;
            Waveform = waveform;
        }

        public DataSpike(DataSpike spike)
        {
            SensorID = spike.SensorID;
            TimeStamp = spike.TimeStamp;
            Waveform = spike.Waveform;   // Is a copy of the pointer to waveform
        }

        public DataSpike(byte[] array)
        {
            int offset = 0;

            SensorID = BitConverter.ToInt32(array, offset);
            // The offset is advanced to 4 before the timestamp is read, so the timestamp occupies
            // bytes 4 to 11.
            TimeStamp = BitConverter.ToInt64(array, offset += 4);

            // Here the offset becomes 12, the header size; a 12-byte array leaves Waveform null,
            // while a 28-byte array gives (28 - 12) / 8 = 2 samples.
            if (array.Length > (offset += 8))
            {
                Waveform = new double[((array.Length - offset) / 8)];

                // The bytes after the header must be a whole multiple of 8, because the copy takes
                // all of them into an array sized by whole doubles.
                Buffer.BlockCopy(array, offset, Waveform, 0, array.Length - offset);
            }
        }

        public byte[] ToArray()
        {
            System.Collections.Generic.List<byte> result = new System.Collections.Generic.List<byte>();

            // SensorID                        
            result.AddRange(BitConverter.GetBytes(SensorID));

            // TimeStamp
            result.AddRange(BitConverter.GetBytes(TimeStamp));

            // Waveform
            if (Waveform != null)
            {
                // Each double takes 8 bytes, so a zero-length Waveform adds no bytes but still
                // differs from null only in the object, not in the output.
                byte[] waveform = new byte[Waveform.Length * 8];

                Buffer.BlockCopy(Waveform, 0, waveform, 0, waveform.Length);

                result.AddRange(waveform);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Writes the same layout as ToArray but puts newTimeStamp in the header; the spike's own
        /// TimeStamp is left unchanged.
        /// </summary>
        public byte[] ToArray(long newTimeStamp)
        {
            System.Collections.Generic.List<byte> result = new System.Collections.Generic.List<byte>();

            // SensorID                        
            result.AddRange(BitConverter.GetBytes(SensorID));

            // TimeStamp
            result.AddRange(BitConverter.GetBytes(newTimeStamp));

            // Waveform
            if (Waveform != null)
            {
                byte[] waveform = new byte[Waveform.Length * 8];

                Buffer.BlockCopy(Waveform, 0, waveform, 0, waveform.Length);

                result.AddRange(waveform);
            }

            return result.ToArray();
        }
    }

    public class SpikePacket
    {
        public System.Guid Stream { get; private set; }
        public long From { get; private set; }
        public long To { get; private set; }
        public System.Collections.Generic.Dictionary<int, System.Collections.Generic.List
            <DataSpike>> Spikes { get; private set; }

        /// <summary>
        /// The spikes dictionary is stored as given, so later changes by the caller show through
        /// Spikes.
        /// </summary>
        public SpikePacket(System.Guid stream, long from, long to,
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<DataSpike>> spikes)
        {            
            Stream = stream;
            From = from;
            To = to;
            Spikes = spikes;            
        }                    
    }
}
