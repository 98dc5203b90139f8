/*
 * Event data pairing an error message with a caller-supplied timestamp, both fixed at
 * construction.
 */
using System;

namespace Branelor.DeviceTools
{
    public class DeviceErrorArgs : EventArgs
    {
        public long TimeStamp { get; private set; }
        public string Message { get; private set; }

        public DeviceErrorArgs(long timeStamp, string message)
        {
            TimeStamp = timeStamp;
            Message = message;
        }
    }
}
