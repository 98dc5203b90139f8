/*
 * Declares the two method attributes that place a contract method on the command path or on the
 * data path, each with a direction. The data attribute also carries the numeric ID that travels in
 * data packets.
 */
using System;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.ProcessCommunication
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public class BranelorCommandExchangeAttribute : Attribute
    {
        public BranelorCommandExchangeAttribute(enOperationDirection direction)
        {
            Direction = direction;
        }

        public enOperationDirection Direction { get; }
    }


    public class BranelorDataExchangeAttribute : Attribute
    {
        public BranelorDataExchangeAttribute(enOperationDirection direction, int id)
        {
            Direction = direction;
            ID = id;
        }

        public enOperationDirection Direction { get; }
        /// <summary>
        /// CheckContract requires this ID to be unique among the data methods on one side.
        /// </summary>
        public int ID { get; }
    }
}
