/*
 * Holds a success flag and an error message for a connector drag-end result. The constructor sets
 * both once, taking the message first.
 */
namespace CommonGui
{
    public class ConnectorDragEndResultEventArgs
    {
        public bool ResultOk { get; private set; }

        public string ErrorMessage { get; private set; }

        public ConnectorDragEndResultEventArgs(string errorMessage, bool resultOk)
        {
            this.ResultOk = resultOk;
            this.ErrorMessage = errorMessage;
        }
    }
}
