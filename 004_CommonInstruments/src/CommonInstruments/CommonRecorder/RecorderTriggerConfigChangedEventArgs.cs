/*
 * Event data flagging whether the start and stop triggers are manual; both default to false.
 */
using System;


namespace CommonInstruments.CommonRecorder
{
	public class RecorderTriggerConfigChangedEventArgs : EventArgs
	{
		public bool IsManualStartTrigger { get; set; }
		public bool IsManualStopTrigger { get; set; }

        public RecorderTriggerConfigChangedEventArgs()
        {
        }
	}
}
