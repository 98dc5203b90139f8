/*
 * Event data reporting whether the recorder is recording and is enabled, and optionally which
 * file, identified by a GUID.
 */
using System;


namespace CommonInstruments.CommonRecorder
{
	public class RecorderIsRecordingEventArgs
	{
		public bool IsRecording { get; private set; }

		public bool IsEnabled { get; private set; }

		public Guid FileGuid { get; private set; }

		public RecorderIsRecordingEventArgs(bool isRecording, bool isEnabled)
		{
			IsRecording = isRecording;
			IsEnabled = isEnabled;
			// Without a file GUID, handlers see Guid.Empty.
			FileGuid = Guid.Empty;
		}

		public RecorderIsRecordingEventArgs(bool isRecording, bool isEnabled, Guid fileGuid)
		{
			IsRecording = isRecording;
			IsEnabled = isEnabled;
			FileGuid = fileGuid;
		}
	}
}
