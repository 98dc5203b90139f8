using System;

namespace Branelor.DeviceTools
{
    public class DeviceResult
    {
        /// <summary>
        /// The tuple is immutable, so a result never changes after it is created.
        /// </summary>
        private Tuple<bool, string> result;

        public DeviceResult(bool isOk, string msg)
        {
            result = Tuple.Create(isOk, msg);
        }


        /// <summary>
        /// Create empty OK result
        /// </summary>
        /// <returns>returns empty ok result</returns>
        public static DeviceResult CreateOkResult()
        {
            // OK results carry an empty message, not null.
            return new DeviceResult(
                isOk: true,
                msg: string.Empty);
        }

        /// <summary>
        /// Create fail result with error message.
        /// </summary>
        /// <param name="msg">Arbitrary error message</param>
        /// <returns>Returns fail result with error message</returns>
        public static DeviceResult CreateFailResult(string msg)
        {
            return new DeviceResult(
                isOk: false,
                msg: msg);
        }

        /// <summary>
        /// Create Device result from Tuple
        /// </summary>
        /// <param name="tuple">Tuple with bool and message</param>
        /// <returns>Returns created Device result from Tuple</returns>
        public static DeviceResult Create(Tuple<bool, string> tuple)
        {
            // A null tuple throws NullReferenceException here. A null Item2 passes through as a
            // null Message.
            return new DeviceResult(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Returns IsOk result bool value
        /// </summary>
        /// <returns>Returns true/false</returns>
        public bool IsOK()
        {
            // Exposed as a method, while Message is a property.
            return result.Item1;
        }

        public string Message
        {
            get
            {
                return result.Item2;
            }
        }
    }
}
