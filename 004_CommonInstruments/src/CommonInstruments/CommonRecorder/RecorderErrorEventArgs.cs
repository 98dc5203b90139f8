/*
 * Event data carrying a recorder error message, fixed when it is created.
 */
namespace CommonInstruments.CommonRecorder
{
	public class RecorderErrorEventArgs : System.EventArgs
	{
		public string Message { get; private set; }

		public RecorderErrorEventArgs(string message)
		{
			Message = message;
		}
	}
}
