using System;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Error event class.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Delivered to handlers through BaseCommunicator.SignalError and EvtError.
        /// </summary>
        public ErrorEventArgs(enErrorCode errorCode, string message)
        {
            this.ErrorCode = errorCode;
            this.Message = message;
        }

        /// <summary>
        /// Public setters let a handler change these values for handlers that run after it.
        /// </summary>
        public enErrorCode ErrorCode { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// State event class.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        public StateEventArgs(enState state)
        {
            this.State = state;
        }

        public enState State { get; set; }
    }

    /// <summary>
    /// Event class for a new state of a communication interface
    /// </summary>
    public class CommunicationInterfaceStateEventArgs : EventArgs
    {
        /// <summary>
        /// Private setters keep these arguments unchanged after construction, unlike ErrorEventArgs
        /// and StateEventArgs.
        /// </summary>
        public enState State { get; private set; }

        public string Message { get; private set; }

        /// <summary>
        /// message defaults to an empty string, not null.
        /// </summary>
        public CommunicationInterfaceStateEventArgs(enState state, string message = "")
        {
            this.State = state;
            this.Message = message;
        }
    }

    /// <summary>
    /// Event class for a new event of a communication interface
    /// </summary>
    public class CommunicationInterfaceEventEventArgs : EventArgs
    {
        public enCommunicationInterfaceEvent Event { get; private set; }

        public string Message { get; private set; }

        public CommunicationInterfaceEventEventArgs(enCommunicationInterfaceEvent evt, string message = "")
        {
            this.Event = evt;
            this.Message = message;
        }
    }
}
