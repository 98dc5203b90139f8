using System;
using System.Collections.Generic;

namespace CaldaNor
{
    // Buffer
    // Class realizes buffer. For each buffer are assosiated 1..N channels
    // Provides:
    // AddData - add data to buffer, if buffer does not contain specified ChID data is ignored
    // ResizeBuffer - changes buffer size, fires NeedUpdate event if buffer should be also updated
    //          if client wants to refill buffer himself he should pass true as forceUpdate argument
    // Get - allows to get several pieces of data:
    //              - channel buffer
    //              - data for specified time
    //              - data for specified channel for specified time 
    public class Buffer
    {
        /// <summary>
        /// These four dictionaries are keyed by channel ID and kept in step: every add, remove and
        /// reset touches all of them.
        /// </summary>
        private Dictionary<int, int[]> buffer = new Dictionary<int, int[]>();
        private Dictionary<int, bool> bufferUpdated = new Dictionary<int, bool>();
        private Dictionary<int, int> min = new Dictionary<int,int>();
        private Dictionary<int, int> max = new Dictionary<int, int>();


        #region Events
        public delegate void NeedUpdateEventHandler(object o, NeedUpdateEventArgs args);
        public delegate void UpdateFinishedEventHandler(object o, UpdateFinishedEventArgs args);
        public delegate void ChUpdateFinishedEventHandler(object o, ChUpdateFinishedEventArgs args);
        /// <summary>
        /// Carries the range the handler is asked to refill.
        /// </summary>
        public class NeedUpdateEventArgs : EventArgs
        {
            public long From { get; private set; }
            public long To { get; private set; }
            public NeedUpdateEventArgs(long from, long to)
            {
                this.From = from;
                this.To = to;
            }
        }
        public class UpdateFinishedEventArgs : EventArgs
        {
            public Buffer Buffer { get; private set; }
            public UpdateFinishedEventArgs(Buffer buffer)
            {
                this.Buffer = buffer;
            }
        }
        public class ChUpdateFinishedEventArgs : EventArgs
        {
            /// <summary>
            /// ChBuffer is the channel's live array, the same object Get(chID) returns.
            /// </summary>
            public int[] ChBuffer { get; private set; }
            public ChUpdateFinishedEventArgs(int[] chBuffer)
            {
                this.ChBuffer = chBuffer;
            }
        }

        public event NeedUpdateEventHandler EvtNeedUpdate;
        public event UpdateFinishedEventHandler EvtUpdateFinished;
        public event ChUpdateFinishedEventHandler EvtChUpdateFinished;
        #endregion

        #region Properties

        public long From { get; private set; }

        public long To { get; private set; }

        private long tick = 0;
        public long Tick
        {
            get { return tick; }
            set
            {
                // The buffer dictionary is the lock object shared by every locking member. A
                // changed Tick with both bounds set forces a full reset and refill.
                lock(buffer)
                {
                    if (tick == value)
                        return;

                    tick = value;

                    //если границы уже установлены (From не равен нулю), то нужно сделать перерасчет буфера
                    if (From != 0)
                        if (To != 0)
                            ResizeBuffer(this.From, this.To, true);
                }
            }
        }


        public int Size
        {
            get 
            {
                // With tick 0 the size is 0, so channels added before Tick is set hold empty
                // arrays.
                if (tick == 0)
                    return 0;

                // Worked numbers: From=1000, To=2000, tick=10 give 100 slots; tick=30 gives 33,
                // since the remainder is truncated.
                return (int)((To - From) / tick); 
            }
        }

        public int[] ChIDs
        {
            get
            {
                int[] chIDs = new int[buffer.Count];
                buffer.Keys.CopyTo(chIDs, 0);
                return chIDs;
            }
        }

        #endregion



        #region Methods

        /// <summary>
        /// проверить наличие канала в буфере
        /// </summary>
        /// <param name="chID">ID канала</param>
        /// <returns>наличие канала</returns>
        public bool Exist(int chID)
        {
            return buffer.ContainsKey(chID);
        }

        /// <summary>
        /// Change buffer size.
        /// If forceUpdate is true - new range is set, every channel buffer is cleared to the new Size
        /// and NeedUpdate event is fired, so the program can refill the buffer in its handler.
        /// If forceUpdate is false - buffer is resized keeping the existing data where possible
        /// (see ResizeBuffer(newFrom, newTo)).
        /// </summary>
        /// <param name="newFrom"></param>
        /// <param name="newTo"></param>
        /// <param name="forceUpdate"></param>
        public void ResizeBuffer(long newFrom, long newTo, bool forceUpdate)
        {
            if (forceUpdate)
            {
                From = newFrom;
                To = newTo;

                int[] chIDs = new int[buffer.Count];
                buffer.Keys.CopyTo(chIDs, 0);


                for (int i = 0; i < chIDs.Length; i++)
                {
                    int chID = chIDs[i];

                    // Size reads the From and To set just above, so those assignments must come
                    // first or the arrays get the old length.
                    buffer[chID] = new int[Size];
                    bufferUpdated[chID] = false;
                    // Int32.MaxValue and Int32.MinValue mean no data yet; any first written value
                    // replaces them.
                    min[chID] = Int32.MaxValue;
                    max[chID] = Int32.MinValue;
                }

                // This fires only after every channel is reset, so a handler can refill through
                // AddData. When reached from the Tick setter it runs inside that lock; the lock is
                // re-entrant, so AddData from the same thread does not block.
                if (EvtNeedUpdate != null)
                     EvtNeedUpdate(this, new NeedUpdateEventArgs(newFrom, newTo));
            }
            else
            {
                ResizeBuffer(newFrom, newTo);
            }


        }

        /// <summary>
        /// Change Buffer size and refills current data with "old" data (for each channel)
        /// </summary>
        /// <param name="newFrom"></param>
        /// <param name="newTo"></param>
        public void ResizeBuffer(long newFrom, long newTo)
        {
            //новый диапазон внутри текущего
            if (newFrom >= From && newTo <= To)
            {
                //считаем смещение нового буфера
                int shift = (int)((newFrom - From) / tick);
                //новый размер буфера
                int size = (int)((newTo - newFrom) / tick);
                //считаем последний элемент в новом буфере
                int end = shift + size - 1;

                // Worked numbers: From=0, To=100, tick=10, newFrom=20, newTo=60 give shift 2, size
                // 4, end 5, so old slots 2..5 become new slots 0..3.
                int[] chIDs = new int[buffer.Count];
                buffer.Keys.CopyTo(chIDs, 0);
                
                foreach (int chID in chIDs)
                {
                    // Per-channel min and max are rebuilt from the kept slice only, so values that
                    // fell outside the new range no longer count.
                    min[chID] = Int32.MaxValue;
                    max[chID] = Int32.MinValue;

                    int[] tem = new int[size];

                    int k = 0;
                    for (int i = shift; i <= end; i++)
                    {
                        tem[k] = buffer[chID][i];
                        if (max[chID] < tem[k])
                            max[chID] = tem[k];

                        if (min[chID] > tem[k])
                            min[chID] = tem[k];

                        k++;
                    }

                    buffer[chID] = tem;
                    if (EvtChUpdateFinished != null)
                        EvtChUpdateFinished(this, new ChUpdateFinishedEventArgs(buffer[chID]));
                }

                // From and To change only after every channel has been copied, so
                // EvtChUpdateFinished handlers above still see the old range while receiving the
                // new array.
                this.From = newFrom;
                this.To = newTo;
                
                if (EvtUpdateFinished != null)
                    EvtUpdateFinished(this, new UpdateFinishedEventArgs(this));

                return;
            }

            // Any range not wholly inside the current one discards all data and asks for a refill
            // through EvtNeedUpdate.
            ResizeBuffer(newFrom, newTo, true);


        }

        /// <summary>
        /// Add data to buffer for specified chanel with correct time shift
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="timeStamp"></param>
        /// <param name="data"></param>
        public void AddData(int chID, long timeStamp, int[] data)
        {
            int end = -1;
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return;
                }

                // Unlike Get, a timestamp equal to To is accepted here.
                if (timeStamp < From || timeStamp > To)
                    return;

                //считаем стартовое смещение данных
                int shift = (int)((timeStamp - From) / tick);

                //считаем последний элемент
                end = shift + data.Length - 1;
                // Data running past the channel's end is dropped rather than wrapped.
                if (end >= buffer[chID].Length)
                    end = buffer[chID].Length - 1;
                int j = 0;
                for (int i = shift; i <= end; i++, j++)
                {
                    buffer[chID][i] = data[j];

                    if (buffer[chID][i] > max[chID])
                        max[chID] = buffer[chID][i];

                    if (buffer[chID][i] < min[chID])
                        min[chID] = buffer[chID][i];

                }
            }
            //поскольку матрицы всегда хранят данные для всего диапазона, то  можно считать, что такое обновление
            //будет единственным, с другой стороны, здесь это не пишется, а то возможно при инициализации при первом обновлении
            //обновление истино
            if (end == buffer[chID].Length - 1)
            {
                // A channel counts as updated only when a write reaches its last slot; partial
                // writes leave the flag false.
                bufferUpdated[chID] = true;
                if (EvtChUpdateFinished != null)
                    EvtChUpdateFinished(this, new ChUpdateFinishedEventArgs(buffer[chID]));
            }

            // The flags are not reset after this fires, so every later AddData fires
            // EvtUpdateFinished again until Clear or a forced resize.
            bool u = true;
            foreach (KeyValuePair<int, bool> item in bufferUpdated)
                u &= item.Value;

            if (u)
                if (EvtUpdateFinished != null)
                    EvtUpdateFinished(this, new UpdateFinishedEventArgs(this));
        }

        /// <summary>
        /// Add channel and fill it with zero data
        /// </summary>
        /// <param name="chID"></param>
        public void AddChannel(int chID)
        {
            lock (buffer)
            {
                if (buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer already contains data for specified channel (" + chID.ToString() + ")");
                    return;
                }

                // The new channel is zero-filled, sized to the current Size, and has no data for
                // min and max yet.
                buffer.Add(chID, new int[Size]);
                bufferUpdated.Add(chID, false);
                min.Add(chID, Int32.MaxValue);
                max.Add(chID, Int32.MinValue);
            }
        }

        /// <summary>
        /// Remove all channels and their data
        /// </summary>
        public void Remove()
        {
            lock (buffer)
            {
                buffer.Clear();
                bufferUpdated.Clear();
                min.Clear();
                max.Clear();
            }
        }

        /// <summary>
        /// Remove channel and its data
        /// </summary>
        /// <param name="chID"></param>
        public void Remove(int chID)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return;
                }

                buffer.Remove(chID);
                bufferUpdated.Remove(chID);
                min.Remove(chID);
                max.Remove(chID);
            }
        }

        /// <summary>
        /// Fill all channels data with zero data
        /// </summary>
        public void Clear()
        {
            lock (buffer)
            {
                // Only array contents and the other dictionaries change here, so enumerating
                // buffer.Keys stays valid.
                foreach (int chID in buffer.Keys)
                {
                    for (int i = 0; i < buffer[chID].Length; i++)
                        buffer[chID][i] = 0;

                    bufferUpdated[chID] = false;
                    min[chID] = Int32.MaxValue;
                    max[chID] = Int32.MinValue;
                }
            }
        }

        /// <summary>
        /// Fill specified channel data with zero data
        /// </summary>
        /// <param name="chID"></param>
        public void Clear(int chID)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return;
                }

                for (int i = 0; i < buffer[chID].Length; i++)
                    buffer[chID][i] = 0;

                bufferUpdated[chID] = false;
                min[chID] = Int32.MaxValue;
                max[chID] = Int32.MinValue;
            }
        }

        /// <summary>
        /// Get specified channel data
        /// </summary>
        /// <param name="chID"></param>
        /// <returns></returns>
        public int[] Get(int chID)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return null;
                }

                // This is the live array, not a copy: later AddData writes show through, and a
                // resize replaces it, so a held reference stops tracking the buffer.
                return buffer[chID];
            }
        }

        /// <summary>
        /// Get specified channel data for specified timeStamp
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public int Get(int chID, long timeStamp)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return 0;
                }

                // Valid timestamps form the half-open range [From, To); outside it 0 is returned,
                // which looks the same as a stored 0.
                if (timeStamp < From || timeStamp >= To)
                    return 0;

                // Worked numbers: From=1000, tick=10, timeStamp=1099 give index 9; integer
                // division floors within a tick.
                int index = (int)((timeStamp - From)/tick);

                return buffer[chID][index];

            }
        }

        /// <summary>
        /// Get all data for specified timeStamp
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public Dictionary<int, int> Get(long timeStamp)
        {
            lock (buffer)
            {
                Dictionary<int, int> data = new Dictionary<int,int>();

                if (timeStamp < From || timeStamp >= To)
                    return data;

                // Guards the division below when Tick has not been set yet.
                if (tick == 0)
                    return data;

                int index = (int)((timeStamp - From)/tick);

                foreach (int chID in buffer.Keys)
                    data.Add(chID, buffer[chID][index]);

                return data;
            }
        }

        /// <summary>
        /// Get data for specified timeStamp for specified channels
        /// </summary>
        /// <param name="chIDs"></param>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public Dictionary<int, int> Get(List<int> chIDs, long timeStamp)
        {
            lock (buffer)
            {
                Dictionary<int, int> data = new Dictionary<int, int>();

                if (timeStamp < From || timeStamp >= To)
                    return data;

                if (tick == 0)
                    return data;

                int index = (int)((timeStamp - From) / tick);

                // Requested IDs that are not channels are skipped; each lookup scans the list.
                foreach (int chID in buffer.Keys)
                {
                    if (chIDs.Contains(chID))
                        data.Add(chID, buffer[chID][index]);
                }
                   
                        
                return data;
            }
        }

        /// <summary>
        /// Получить минимум буфера
        /// </summary>
        public int Min()
        {
            // With no channels this returns Int32.MaxValue; a channel with no data yet also
            // contributes that sentinel.
            int min = Int32.MaxValue;
            foreach (int chID in buffer.Keys)
            {
                if (min > this.min[chID])
                    min = this.min[chID];
            }
            return min;
        }

        /// <summary>
        /// Получить максимум буфера
        /// </summary>
        public int Max()
        {
            // With no channels this returns Int32.MinValue; a channel with no data yet also
            // contributes that sentinel.
            int max = Int32.MinValue;
            foreach (int chID in buffer.Keys)
            {
                if (max < this.max[chID])
                    max = this.max[chID];
            }
            return max;
        }

        public int Min(int chID)
        {
            // An unknown channel gives 0, the same as a channel whose minimum is 0.
            if (!min.ContainsKey(chID))
                return 0;

            return min[chID];
        }

        public int Max(int chID)
        {
            if (!max.ContainsKey(chID))
                return 0;

            return max[chID];
        }

        /// <summary>
        /// Search minimum data on specified range - data on specified range are recalculated every function call
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int Min(int chID, long from, long to)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return 0;
                }

                // A range reaching outside [From, To] yields 0, not a sentinel.
                if (from < From || to > To)
                    return 0;

                int shift = (int)((from - From) / tick);
                // The end slot is inclusive, so the slot at `to` is included: From=0, tick=10,
                // from=20, to=50 scan slots 2..5, clamped to the last slot.
                int end = Math.Min(shift + (int)((to - from) / tick), buffer[chID].Length - 1);

                int min = Int32.MaxValue;
                for (int i = shift; i <= end; i++)
                {
                    if (min > buffer[chID][i])
                        min = buffer[chID][i];
                }

                return min;
            }
           
        }

        /// <summary>
        /// Search maximum data on specified range - data on specified range are recalculated every function call
        /// </summary>
        /// <param name="chID"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int Max(int chID, long from, long to)
        {
            lock (buffer)
            {
                if (!buffer.ContainsKey(chID))
                {
                    DebugPrint.Print("Buffer does not contain data for specified channel (" + chID.ToString() + ")");
                    return 0;
                }

                if (from < From || to > To)
                    return 0;

                int shift = (int)((from - From) / tick);
                int end = Math.Min(shift + (int)((to - from) / tick), buffer[chID].Length - 1);

                int max = Int32.MinValue;
                for (int i = shift; i <= end; i++)
                {
                    if (max < buffer[chID][i])
                        max = buffer[chID][i];
                }

                return max;
            }

        }

        /// <summary>
        /// Search minimum data on specified range for all data channels - data on specified range are recalculated every function call
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int Min(long from, long to)
        {
            int min = Int32.MaxValue;
            foreach (int chID in  buffer.Keys )
            {
                // A channel whose range check fails contributes 0 here, which takes part in the
                // minimum like real data.
                int tmp = Min(chID, from, to);

                if (min > tmp)
                    min = tmp;
            }

            return min;
        }

        /// <summary>
        /// Search maximum data on specified range for all data channels - data on specified range are recalculated every function call
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public int Max(long from, long to)
        {
            int max = Int32.MinValue;
            foreach (int chID in buffer.Keys)
            {
                // As in Min, a failed range check contributes 0 to the maximum.
                int tmp = Max(chID, from, to);

                if (max < tmp)
                    max = tmp;
            }

            return max;
        }
        #endregion
    }
}
