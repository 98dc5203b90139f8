using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Branelor.DataStream
{
    /// <summary>
    /// DataQueueState events
    /// </summary>
    public class DataQueueState : EventArgs
    {
        /// <summary>
        /// TimeStamp in us
        /// </summary>
        public long TimeStamp { get; private set; }
        public enDataQueueState State { get; private set; }

        /// <summary>
        /// Constructor defines the DataQueueState.
        /// </summary>
        /// <param name="timeStamp">TimeStamp in us</param>
        /// <param name="state">State of DataQueue</param>
        public DataQueueState(long timeStamp, enDataQueueState state)
        {
            this.TimeStamp = timeStamp;
            this.State = state;
        }
    }

    /// <summary>
    /// DataQueuWatchdogWatchdog events
    /// </summary>
    public class DataQueueWatchdog : EventArgs
    {
        /// <summary>
        /// Data queue name
        /// </summary>
        public string DataQueueName { get; private set; }

        /// <summary>
        /// TimeStamp in us
        /// </summary>
        public long TimeStamp { get; private set; }

        /// <summary>
        /// Data queue size
        /// </summary>
        public long DataQueueSize { get; private set; }

        /// <summary>
        /// Constructor defines the DataQueuWatchdogWatchdog.
        /// </summary>
        /// <param name="dataQueueName">Data queue name</param>
        /// <param name="timeStamp">TimeStamp in us</param>
        /// <param name="dataQueueSize">Data queue size</param>
        public DataQueueWatchdog(string dataQueueName, long timeStamp, long dataQueueSize)
        {
            DataQueueName = dataQueueName;
            this.TimeStamp = timeStamp;
            DataQueueSize = dataQueueSize;
        }
    }

    /// <summary>
    /// Delegate definiton fo the DataQueueState event function
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="queueEvent">DataQueueState event argument</param>
    public delegate void DataQueueStateEventHandler(object sender, DataQueueState queueEvent);

    /// <summary>
    /// Delegate definiton fo the DataQueueWatchdog event function
    /// </summary>
    /// <param name="sender">Sender object</param>
    /// <param name="watchdogEvent">DataQueueWatchdog event argument</param>
    public delegate void DataQueueWatchdogEventHandler(object sender, DataQueueWatchdog watchdogEvent);

    /// <summary>
    /// Data queue can store data for event driven processing.
    /// </summary>
    /// <typeparam name="T">Data type of the data queue.</typeparam>
    /// <remarks>Version: 1.0.0</remarks>
    public class DataQueue<T>
    {
        /// <summary>
        /// Delegate for the data event function.
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="data">Output data</param>
        public delegate void DataEventHandler(object sender, T data);

        /// <summary>
        /// Data event is used to transfer data
        /// </summary>
        public event DataEventHandler EvtData;

        /// <summary>
        /// Watch dog event publish watch dog events
        /// </summary>
        public event DataQueueWatchdogEventHandler EvtWatchdog;

        /// <summary>
        /// State event publish queue state events
        /// </summary>
        public event DataQueueStateEventHandler EvtState;

        /// <summary>
        /// Data content
        /// </summary>
        private Queue<T> dataQueue = new Queue<T>();

        /// <summary>
        /// Indicator for finishing the thread
        /// </summary>
        private volatile bool finish;

        /// <summary>
        /// Indicator for aborting the thread
        /// </summary>
        private volatile bool halt;

        /// <summary>
        /// Data queue thread
        /// </summary>
        private Thread dispatchThread;

        /// <summary>
        /// Watch dog timer
        /// </summary>
        private Timer watchdogTimer;

        /// <summary>
        /// Watch dog offset
        /// </summary>
        private long watchdogTimerOffset = 10000; // 10ms

        /// <summary>
        /// Watch dog data
        /// </summary>
        private long watchdogTimeStamp;

        /// <summary>
        /// Name of the data queue, the name is reported by the watch dog events
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Cycle time of watch dog events in µs
        /// </summary>
        public long WatchdogTick { get; set; }
        
        /// <summary>
        /// Indicates if Data Queue is running
        /// </summary>
        public bool Running { get; private set; }

        /// <summary>
        /// Constructor defines the internal state data.
        /// </summary>
        public DataQueue()
        {
            Name = "Branelor.DataQueue";
            // WatchdogTick is in µs, and Start divides it by 1000 for the timer. The default
            // 1000000 µs gives a 1000 ms period. A value below 1000 gives period 0, so the timer
            // fires only once.
            WatchdogTick = 1000000; // 1s
        }

        /// <summary>
        /// Starts the data queue 
        /// </summary>
        public void Start()
        {
            // Calling Start while the queue is running does nothing. Items added before Start are
            // dropped by the Clear below.
            if (!Running)
            {
                finish = false;
                halt = false;
                Running = true;

                dataQueue.Clear();

                dispatchThread = new Thread(DataDispatcher);
                dispatchThread.Name = Name;
                dispatchThread.Start();
                // The first watchdog event reports 10000 µs, after a 10 ms due time. With the
                // default tick, events report 10000, 1010000, 2010000 µs and so on.
                watchdogTimeStamp = watchdogTimerOffset;
                watchdogTimer = new Timer(WatchdogTimerDispatcher);

                // Start watch dog timer
                watchdogTimer.Change(watchdogTimerOffset / 1000, WatchdogTick / 1000);
            }
        }

        /// <summary>
        /// Breaks the data queue, erases all remaining elements stored in the queue
        /// </summary>
        public void Break()
        {
            // Break does not wait. The dispatcher stops after the item it is handling, discards
            // the rest, and Running stays true until it has exited.
            halt = true;
        }

        /// <summary>
        /// Clear empties the data queue.
        /// </summary>
        public void Clear()
        {
            lock (dataQueue)
            {
                dataQueue.Clear();
            }
        }

        /// <summary>
        /// Finish indicates that the data queue should finish its work and 
        /// stop the data processing as soon as the data queue is empty.
        /// </summary>
        public void Finish()
        {
            // Finish blocks until every queued item has been dispatched and the thread has ended.
            // It must not be called from an EvtData or EvtState handler, since those run on the
            // dispatch thread, and Join would wait for that thread itself. If Start was never
            // called, it returns at once.
            finish = true;

            if(dispatchThread != null)
            {
                dispatchThread.Join();
                dispatchThread = null;
            }
        }

        /// <summary>
        /// Adds data to the data queue.
        /// </summary>
        /// <param name="data">Input data for the data queue.</param>
        public void Add(T data)
        {
            // Push data into data queue
            lock (dataQueue)
            {
                dataQueue.Enqueue(data);
            }
        }

        /// <summary>
        /// Internal data dispatcher of the data queue
        /// </summary>
        private void DataDispatcher()
        {
            // Both state events carry time stamp 0 and are raised on the dispatch thread.
            if (EvtState != null)
                EvtState(this, new DataQueueState(0, enDataQueueState.Started));

            while (!halt)
            {
                int count = 0;

                // Fetch number of elements
                lock (dataQueue)
                {
                    count = dataQueue.Count;
                }

                // Data available
                if (count > 0)
                {
                    T data;

                    lock (dataQueue)
                    {
                        // The lock is released before EvtData runs, so a slow handler does not
                        // block Add on other threads.
                        data = dataQueue.Dequeue();
                    }

                    // publish data event
                    if (EvtData != null)
                        EvtData(this, data);
                }
                else
                {
                    // When the queue is empty, new data may wait up to 25 ms. finish is checked
                    // only here, on an empty queue, so all items added before the queue runs dry
                    // still get dispatched.
                    Thread.Sleep(25);

                    // End of data, finish dispatching
                    if (finish && dataQueue.Count == 0)
                        halt = true;
                }
            }

            // Clear data queue content
            lock (dataQueue)
            {
                // This only finds items left behind after Break, because Finish ends the loop only
                // on an empty queue.
                dataQueue.Clear();
            }

            // The watchdog is stopped here on the dispatch thread, so it keeps reporting until
            // dispatching has ended.
            watchdogTimer.Change(-1, -1);
            watchdogTimer.Dispose();
            watchdogTimer = null;

            if (EvtState != null)
                EvtState(this, new DataQueueState(0, enDataQueueState.Finished));

            // Running becomes false only after the Finished event, so a Start called from that
            // handler does nothing.
            Running = false;
        }

        private void WatchdogTimerDispatcher(object state)
        {
            if (EvtWatchdog != null)
            {
                // This runs on a thread-pool thread. The time stamp advances only while a handler
                // is attached, so it counts reported ticks, not elapsed time.
                EvtWatchdog(this, new DataQueueWatchdog(Name, watchdogTimeStamp, dataQueue.Count));
                
                // Update time stamp of watch dog
                watchdogTimeStamp += WatchdogTick;
            }
        }
    }
}
