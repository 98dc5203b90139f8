/*
 * Keeps a fixed number of timestamped sample chunks in a ring and serves samples by timestamp.
 * Size must be set first, because only its setter creates the array. Tick is the spacing between
 * samples, so the last sample of a chunk is at TimeStamp + (Length - 1) * Tick. Write overwrites
 * the oldest slot, updates the readable range From–To under syncLock, then raises EvtNewData.
 * Read(from, to) copies a span that may cross chunks, and Read(timeStamp) returns one sample,
 * caching the chunk it found.
 */
using System;

namespace Branelor.DataStream
{
    /// <summary>
    /// A block of samples starting at TimeStamp. The parameterless constructor leaves Data null.
    /// </summary>
    public class DataChunk<T> where T : struct
    {
        public long TimeStamp { get; private set; }
        public int ID { get; private set; }
        public bool Last { get; private set; }
        public T[] Data { get; private set; }
        
        public DataChunk()
        {
            ID = -1;
            TimeStamp = -1;
            Data = null;
        }
        public DataChunk(int id, long timeStamp, bool last, T[] data)
        {
            ID = id;
            TimeStamp = timeStamp;
            Last = last;
            Data = data;
        }

        public void SetLast()
        {
            Last = true;
        }
    }

    public class RingBuffer<T> where T : struct
    {
        public event NewDataEventHandler EvtNewData;
        /// <summary>
        /// Setting Size discards every stored chunk and fills each slot with an empty chunk at
        /// timestamp 0, so the scanning loops never meet a null slot. It does not rewind writeIndex
        /// or the range; Reset does.
        /// </summary>
        public int Size
        {
            get { return buffer.Length; }
            set
            {
                buffer = new DataChunk<T>[value];
                for (int i = 0; i < buffer.Length; ++i)
                {
                    buffer[i] = new DataChunk<T>(0, 0, false, new T[0]);
                }
            }
        }
        /// <summary>
        /// Read divides by Tick, so Tick must be non-zero before any read.
        /// </summary>
        public long Tick { get; set; }

        public long From
        {
            get { lock (syncLock){ return readFrom; } }
        }

        public long To
        {
            get { lock (syncLock) { return readTo; } }
        }

        public delegate void NewDataEventHandler(Object sender, NewDataEventArgs e);

        public class NewDataEventArgs : EventArgs
        {
            public long From { get; private set; }
            public long To { get; private set; }

            public NewDataEventArgs(long from, long to)
            {
                From = from;
                To = to;
            }
        }

        private object syncLock = new object();
        private long readFrom;
        private long readTo;
        /// <summary>
        /// Becomes true at the first wrap of writeIndex; from then on, the slot at writeIndex holds
        /// the oldest chunk.
        /// </summary>
        private bool firstPassFinished;
        private int writeIndex;
        private int readStartIndex;
        private DataChunk<T>[] buffer;

        private DataChunk<T> lastReadDataChunk;
        private long lastReadDataChunkFrom;
        private long lastReadDataChunkTo;

        public RingBuffer()
        {
           
        }

        /// <summary>
        /// Rebuilds the same number of empty slots through Size and rewinds the indices, the range
        /// and the read cache. It needs Size to have been set already.
        /// </summary>
        public void Reset()
        {
            lock (syncLock)
            {
                int bufferSize = buffer.Length;
                Size = bufferSize;
                firstPassFinished = false;
                writeIndex = 0;
                readStartIndex = 0;
                readFrom = 0;
                readTo = 0;
                lastReadDataChunk = null;
            }
        }

        public void Write(DataChunk<T> chunk)
        {
            lock (syncLock)
            {
                buffer[writeIndex] = chunk;

                ++writeIndex;
                if (writeIndex >= buffer.Length)
                {
                    writeIndex = 0;
                    if (!firstPassFinished)
                    {
                        firstPassFinished = true;
                    }
                }

                if (firstPassFinished)
                {
                    readStartIndex = writeIndex;
                    // Example with Size 3, Tick 10 and chunks of 10 samples at 0, 100 and 200: the
                    // third write wraps to slot 0. A fourth chunk at 300 then goes into slot 0,
                    // writeIndex becomes 1, and From becomes buffer[1].TimeStamp = 100.
                    readFrom = buffer[writeIndex].TimeStamp;
                }
                else
                {
                    // Before the first wrap, slot 0 holds the oldest chunk.
                    readFrom = buffer[0].TimeStamp;
                }
                // The timestamp of the chunk's last sample. For TimeStamp 300, 10 samples and Tick
                // 10 this is 300 + 100 - 10 = 390.
                readTo = chunk.TimeStamp + (chunk.Data.Length * Tick) - Tick;
            }

            // The event is raised after the lock is released, so handlers do not hold syncLock
            // while they run.
            if (EvtNewData != null)
            {
                EvtNewData(this, new NewDataEventArgs(readFrom, readTo));
            }
        }

        /// <summary>
        /// Returns the newest chunk: the slot before writeIndex, or the last slot when writeIndex
        /// has just wrapped to 0. Returns null when nothing has been written since Size was set or
        /// since Reset.
        /// </summary>
        public DataChunk<T> GetCurrentChunk()
        {
            lock (syncLock)
            {
                if (writeIndex > 0)
                {
                    return buffer[writeIndex - 1];
                }
                if (firstPassFinished)
                {
                    return buffer[buffer.Length-1];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the chunk written before the newest one. The loop body runs at most once,
        /// returning slot writeIndex-2 when writeIndex is 2 or more. After a wrap, writeIndex 1
        /// gives the last slot and writeIndex 0 gives the second-to-last. With fewer than two
        /// chunks written, it returns null.
        /// </summary>
        public DataChunk<T> GetPreviousChunk()
        {
            lock (syncLock)
            {
                int i = writeIndex;
                for (; i > 1; --i)
                {
                    return buffer[writeIndex - 2];
                }
                //we did not find a valid index over the loop
                if (writeIndex==1 && firstPassFinished)
                {
                    return buffer[buffer.Length - 1];
                }
                if (writeIndex == 0)
                {
                    if (firstPassFinished)
                    {
                        return buffer[buffer.Length - 2];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns (to - from) / Tick samples starting at from, so the sample at to is not
        /// included. For Tick 10, from 120 and to 160 that is 4 samples (120 to 150). It returns
        /// null when the range lies outside From–To.
        /// </summary>
        public T[] Read(long from, long to)
        {
            lock (syncLock)
            {
                if (from >= readFrom && to <= readTo)
                {
                    int count = (int)((to - from) / Tick);
                    T[] data = new T[count];
                    int idx = -1;
                    long dataIndex = -1;
                    long chunkStart = -1;
                    long chunkEnd = -1;

                    // Empty placeholder slots never match, because their chunkEnd is TimeStamp -
                    // Tick, which is below chunkStart. If several slots contain from, the last one
                    // scanned wins.
                    for (int i = 0; i < buffer.Length; ++i)
                    {
                        chunkStart = buffer[i].TimeStamp;
                        chunkEnd = chunkStart + (buffer[i].Data.Length * Tick) - Tick;

                        if (chunkStart <= from && chunkEnd >= from)
                        {
                            idx = i;
                            // Offset of from inside the chunk: a chunk at 100, from 120 and Tick
                            // 10 give index 2.
                            dataIndex = (from - chunkStart) / Tick;
                        }
                    }

                    for (int i = 0; i < count; ++i)
                    {
                        data[i] = buffer[idx].Data[dataIndex];

                        ++dataIndex;
                        // When one chunk runs out, copying continues in the next slot and wraps
                        // from the last slot to slot 0, the same order Write fills slots in.
                        if (dataIndex >= buffer[idx].Data.Length)
                        {
                            ++idx;
                            dataIndex = 0;

                            if (idx >= buffer.Length)
                            {
                                idx = 0;
                            }
                        }
                    }
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the single sample covering timeStamp, or default(T) when no slot holds it.
        /// Unlike the range overload, it does not check From and To.
        /// </summary>
        public T Read(long timeStamp)
        {
            lock (syncLock)
            {
                // Fast path: the chunk found by an earlier call is reused while timeStamp falls
                // within the bounds recorded for it. Reset clears this cache.
                if (lastReadDataChunk != null
                    && lastReadDataChunkFrom <= timeStamp
                    && lastReadDataChunkTo >= timeStamp)
                {
                    // Integer division rounds down, so with a chunk at 300 and Tick 10, timestamps
                    // 330 and 335 both give index 3.
                    long index = (timeStamp - lastReadDataChunkFrom) / Tick;
                    return lastReadDataChunk.Data[index];
                }
                else
                {
                    for (int i = 0; i < buffer.Length; ++i)
                    {
                        long chunkStart = buffer[i].TimeStamp;
                        long chunkEnd = chunkStart + (buffer[i].Data.Length * Tick) - Tick;

                        if (chunkStart <= timeStamp && chunkEnd >= timeStamp)
                        {
                            lastReadDataChunk = buffer[i];
                            lastReadDataChunkFrom = chunkStart;
                            lastReadDataChunkTo = chunkEnd;
                            long index = (timeStamp - chunkStart) / Tick;
                            return buffer[i].Data[index];
                        }
                    }

                }
            }

            return default(T);
        }
    }
}
