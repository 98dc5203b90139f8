/*
 * Holds one timed event: an ID, a timestamp, a duration, a Last flag and an array of value-type
 * items. The parameterless constructor sets ID, timestamp and duration to -1, Last to false, and
 * Info to a one-element array.
 */
namespace Branelor.DataStream
{
    public class DataEvent<T> where T : struct
    {
        public int EventID { get; private set; }
        public long TimeStamp { get; private set; }
        public long Duration { get; private set; }
        public bool Last { get; private set; }
        public T[] Info { get; private set; }

        public DataEvent()
        {
            EventID = -1;
            Last = false;
            TimeStamp = -1;
            Duration = -1;
            Info = new T[1];
        }
        public DataEvent(int id, long timeStamp, long duration, bool last, T[] info)
        {
            EventID = id;
            TimeStamp = timeStamp;
            Duration = duration;
            Last = last;
            Info = info;
        }
    }
}
