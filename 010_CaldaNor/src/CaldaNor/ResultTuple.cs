using System;

namespace CaldaNor
{
    /// <summary>
    /// Result of an operation: OK or failed with a message.
    /// </summary>
    public class ResultTuple
    {
        private Tuple<bool, string> result;

        public ResultTuple(bool isOk, string msg)
        {
            result = Tuple.Create(isOk, msg);
        }

        /// <summary>
        /// Create empty OK result
        /// </summary>
        /// <returns>returns empty ok result</returns>
        public static ResultTuple CreateOkTuple()
        {
            return new ResultTuple(true, string.Empty);
        }

        /// <summary>
        /// Create fail result with error message.
        /// </summary>
        /// <param name="msg">Arbitrary error message</param>
        /// <returns>Returns fail result with error message</returns>
        public static ResultTuple CreateFailTuple(string msg)
        {
            return new ResultTuple(false, msg);
        }

        /// <summary>
        /// Create result from Tuple
        /// </summary>
        /// <param name="tuple">Tuple with bool and message</param>
        /// <returns>Returns created result from Tuple</returns>
        public static ResultTuple Create(Tuple<bool, string> tuple)
        {
            return new ResultTuple(tuple.Item1, tuple.Item2);
        }

        /// <summary>
        /// Returns IsOk result bool value
        /// </summary>
        /// <returns>Returns true/false</returns>
        public bool IsOK()
        {
            return result.Item1;
        }

        public string Message
        {
            get
            {
                return result.Item2;
            }
        }

        /// <summary>
        /// Marks the result as failed and appends the message to the messages collected so far.
        /// </summary>
        /// <param name="msg">Arbitrary error message</param>
        public void AddFailMessage(string msg)
        {
            string message = string.IsNullOrEmpty(result.Item2) ? msg : result.Item2 + Environment.NewLine + msg;
            result = Tuple.Create(false, message);
        }
    }
}
