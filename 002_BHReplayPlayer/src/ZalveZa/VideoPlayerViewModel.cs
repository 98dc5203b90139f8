namespace ZalveZa
{
    using System;
    using System.Windows.Input;

    using BHReplayDll;

    using NorneMex.Core.Instruments.Contracts;

    using WpfTools.MVVM;

    /// <summary>
    ///     View model of the video player: takes the sync messages the instrument receives to the player and
    ///     asks the view (VideoPlayerUI) to load, play, step and stop through its *Requested events.
    /// </summary>
    public class VideoPlayerViewModel : ViewModelBase
    {
        public enum PlayerStatusType
        {
            Stopped,
            Playing,
            Paused,
            NoVideo
        }

        #region Private Fields
        // the VideoPlayer, held as InstrumentBase so that the view model loads without the WPF runtime (VideoPlayer
        // itself does not: its LoadUI needs it); only the answers to the explorer use it as VideoPlayer
        private readonly InstrumentBase videoPlayer;
        private string filePath;
        private int timeCode;
        #endregion

        #region Construction

        /// <summary>
        /// The instrument is used as VideoPlayer only in the explorer calls; there the cast throws
        /// unless a VideoPlayer was passed in.
        /// </summary>
        public VideoPlayerViewModel(InstrumentBase videoPlayer)
        {
            this.videoPlayer = videoPlayer;

            // Every command can execute only while a video is loaded, so all of them are disabled
            // while the status is NoVideo.
            PlayOrPauseCommand = new ActionCommand(o => OnRequested(PlayOrPauseRequested), o => IsVideoLoaded);
            FastForwardCommand = new ActionCommand(o => OnRequested(FastForwardRequested), o => IsVideoLoaded);
            FastBackwardCommand = new ActionCommand(o => OnRequested(FastBackwardRequested), o => IsVideoLoaded);
            SlowForwardCommand = new ActionCommand(o => OnRequested(SlowForwardRequested), o => IsVideoLoaded);
            SlowBackwardCommand = new ActionCommand(o => OnRequested(SlowBackwardRequested), o => IsVideoLoaded);
        }

        #endregion

        #region Events

        public event EventHandler OpenRequested;
        public event EventHandler CloseRequested;
        public event EventHandler PlayOrPauseRequested;
        public event EventHandler StopRequested;
        public event EventHandler FastForwardRequested;
        public event EventHandler FastBackwardRequested;
        public event EventHandler SlowForwardRequested;
        public event EventHandler SlowBackwardRequested;

        #endregion

        #region Commands

        public ICommand PlayOrPauseCommand { get; }
        public ICommand FastForwardCommand { get; }
        public ICommand FastBackwardCommand { get; }
        public ICommand SlowForwardCommand { get; }
        public ICommand SlowBackwardCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        ///     The video player of the view; set when the view is loaded.
        /// </summary>
        public Win32BHReplayWpfHost Player { get; set; }

        /// <summary>
        ///     Duration of the recording the video belongs to, as the explorer sends it with the video file.
        /// </summary>
        public long Duration { get; set; }

        /// <summary>
        ///     The video file: setting it asks the view to load the video.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                filePath = value;
                // OpenRequested is raised on every assignment, even for the same path or null.
                OnRequested(OpenRequested);
            }
        }

        /// <summary>
        ///     The time code the explorer synchronizes to: setting it moves the player there.
        /// </summary>
        public int TimeCode
        {
            get { return timeCode; }
            set
            {
                timeCode = value;
                // Player must already be set by the view, because the seek goes straight to it.
                Player.SeekTimeCode(value);
            }
        }

        /// <summary>
        /// Starts as NoVideo, so the commands stay disabled until a status is set.
        /// </summary>
        public PlayerStatusType PlayerStatus { get; set; } = PlayerStatusType.NoVideo;

        public bool IsPlaying
        {
            get { return PlayerStatus == PlayerStatusType.Playing; }
        }

        private bool IsVideoLoaded
        {
            get { return PlayerStatus != PlayerStatusType.NoVideo; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Stops the video and asks the view to close it.
        /// </summary>
        public void CloseFile()
        {
            // Stop is requested before close. filePath is cleared through the field, so the
            // FilePath setter, and with it OpenRequested, is not triggered.
            OnRequested(StopRequested);
            OnRequested(CloseRequested);
            filePath = null;
            PlayerStatus = PlayerStatusType.NoVideo;
        }

        /// <summary>
        ///     Sends the time code of the current video frame to the explorer.
        /// </summary>
        public void SyncCurrentTimestamp()
        {
            ((VideoPlayer)videoPlayer).SynchronizeTimeToCurrentVideoFrame(Player.GetTimeCode());
        }

        /// <summary>
        ///     Sends the annotation at the current video frame to the explorer, which shows it and saves it in
        ///     the recording's annotation file (.msra).
        /// </summary>
        /// <param name="annotation">The annotation text.</param>
        public void SaveAnnotation(string annotation)
        {
            ((VideoPlayer)videoPlayer).SignalUpdateEventDisplay(Player.GetTimeCode(), annotation);
        }

        #endregion

        #region Private Methods

        private void OnRequested(EventHandler requested)
        {
            // With no subscriber the request is dropped without error.
            requested?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
