/*
 * Exception for process communication errors that carries only a message.
 */
using System;

namespace Branelor.ProcessCommunication
{
    [Serializable]
    public class ProcessCommunicationException : Exception
    {
        public ProcessCommunicationException(string message) : base(message) { }
    }
}
