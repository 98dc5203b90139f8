// Stand-in for BHReplayDll's Win32BHReplayWpfHost (a native Win32 video player hosted in WPF), written from this
// project's callers (ZalveZa's VideoPlayerUI and VideoPlayerViewModel); it is not the vendor's code. It plays and
// draws nothing: it keeps the time code it is told and reports it. The time code range of a video is not known
// to it, so GetTimeCodeRange reports none and TimeCodeRangeDetermined and VideoFinished are never raised.

using System;
using System.IO;
using System.Windows.Controls;

namespace BHReplayDll
{
    /// <summary>
    /// Arguments of the TimeCodeRangeDetermined event: the first and the last time code of the video.
    /// </summary>
    public class TimeCodeRangeEventArgs : EventArgs
    {
        public TimeCodeRangeEventArgs(int startTimeCode, int endTimeCode)
        {
            StartTimeCode = startTimeCode;
            EndTimeCode = endTimeCode;
        }

        public int StartTimeCode { get; }

        public int EndTimeCode { get; }
    }

    /// <summary>
    /// The video player control: loads a video file, plays, pauses, stops and seeks by time code.
    /// </summary>
    public class Win32BHReplayWpfHost : Control
    {
        private const int ErrorFileNotFound = 2;

        private int timeCode;

        /// <summary>Raised when the video has played to its end.</summary>
        public event EventHandler VideoFinished;

        /// <summary>Raised when the time code range of the loaded video is known.</summary>
        public event EventHandler<TimeCodeRangeEventArgs> TimeCodeRangeDetermined;

        /// <summary>Length of one time code step in microseconds (one frame at 25 frames per second).</summary>
        public long TimecodeIntervallInMicroSecs { get; } = 40000;

        /// <summary>Whether the video is playing.</summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Loads the video file.
        /// </summary>
        /// <returns>0, or the Win32 error code why the file could not be loaded.</returns>
        public int LoadVideo(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return ErrorFileNotFound;
            }
            IsPlaying = false;
            timeCode = 0;
            return 0;
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Pause()
        {
            IsPlaying = false;
        }

        public void Stop()
        {
            IsPlaying = false;
            timeCode = 0;
        }

        public void SeekTimeCode(int newTimeCode)
        {
            timeCode = newTimeCode;
        }

        public int GetTimeCode()
        {
            return timeCode;
        }

        /// <summary>
        /// The first and the last time code of the video; int.MinValue where it is not known.
        /// </summary>
        public Tuple<int, int> GetTimeCodeRange()
        {
            return Tuple.Create(int.MinValue, int.MinValue);
        }
    }
}
