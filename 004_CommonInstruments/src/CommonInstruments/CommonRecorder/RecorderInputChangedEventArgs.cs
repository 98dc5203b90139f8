/*
 * Event data telling handlers whether the recorder's current input is valid.
 */
namespace CommonInstruments.CommonRecorder
{
	public class RecorderInputChangedEventArgs
	{
		public bool HasValidInput { get; private set; }

		public RecorderInputChangedEventArgs(bool hasValidInput)
		{
			HasValidInput = hasValidInput;
		}
	}
}
