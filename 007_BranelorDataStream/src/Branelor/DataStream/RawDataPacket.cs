/*
 * Holds sample chunks under int keys for the time range From to To and cuts out sub-ranges
 * assuming one sample every tick starting at From. GetCopyFromTo turns the timestamps into sample
 * indices and GetElements copies those samples from every chunk.
 */
using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    public class RawDataPacket<T> where T : struct
    {
        public Dictionary<int, DataChunk<T>> Data { get; private set; }
        public long From { get; private set; }
        public long To { get; private set; }

        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> adData)
        {
            From = from;
            To = to;
            Data = adData;
        }

        public RawDataPacket<T> GetCopyFromTo(long firstTs, long lastTs, int tick)
        {
            // Example: From 1000, tick 100, firstTs 1050, lastTs 1400 gives firstSample ceil(0.5)
            // = 1 and lastSample ceil(300 / 100) = 3, so the copy spans 1100 to 1400.
            var firstSample = (int)Math.Ceiling((firstTs - From) / (double)tick);
            var lastSample = (int)Math.Ceiling((lastTs - From - tick) / (double)tick);

            RawDataPacket<T> pkg = null;
            // When the window holds no whole sample the method returns null.
            if (firstSample <= lastSample)
            {
                var newData = GetElements(firstSample, lastSample);
                pkg = new RawDataPacket<T>(From + firstSample * tick, From + (lastSample + 1) * tick, newData);
            }
            return pkg;
        }

        private Dictionary<int, DataChunk<T>> GetElements(int firstSample, int lastSample)
        {
            var newData = new Dictionary<int, DataChunk<T>>();
            foreach (var dataPair in Data)
            {
                var newSamples = new T[lastSample - firstSample + 1];
                // Each new chunk keeps the source chunk's ID, TimeStamp and Last; only its Data is
                // sliced, and the indices must lie inside every chunk's Data.
                var newData1 = new DataChunk<T>(dataPair.Value.ID, dataPair.Value.TimeStamp, dataPair.Value.Last, newSamples);

                for (int i = 0, origIdx = firstSample; origIdx <= lastSample; i++, origIdx++)
                    newSamples[i] = dataPair.Value.Data[origIdx];

                newData.Add(dataPair.Key, newData1);
            }
            return newData;
        }
    }
}
