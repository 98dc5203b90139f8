/*
 * Code-behind for the player view, which turns view model requests into calls on the embedded
 * replay host. When the DataContext changes, the view moves its subscriptions to the new view
 * model's request events. Opening loads the file and waits for the host to report the time-code
 * range, which then becomes the slider's range. While playing, a 100 ms timer polls the host's
 * time code to move the slider and the time text. Play, pause and stop switch that timer and the
 * button icon. Fast and slow steps move by time codes, clamp to the timeline, and can sync the
 * current timestamp when the stepping checkbox is ticked. An annotation popup hands its text to
 * the view model.
 */
using BHReplayDll;


namespace ZalveZa
{
    using System.ComponentModel;
    using System.IO;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    ///     Interaction logic for VideoPlayerUI.xaml
    /// </summary>
    public partial class VideoPlayerUI : UserControl
    {
        /// <summary>
        /// Step sizes are counted in time codes, not milliseconds. A slow step goes forward 1 but
        /// back 2.
        /// </summary>
        private const int FastIncrementDecrementValue = 50;
        private const int SlowIncrementValue = 1;
        private const int SlowDecrementValue = 2;

        /// <summary>
        /// Runs only between Play and Pause or Stop, and keeps the slider in step with the playing
        /// video.
        /// </summary>
        private DispatcherTimer playVideoTimer;

        public VideoPlayerUI()
        {
            InitializeComponent();

            // When the host reports the video has ended, the view takes the same path as a Stop
            // request.
            BHReplayWpfHost.VideoFinished += VideoFinished;
            playVideoTimer = new DispatcherTimer();
            playVideoTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
            playVideoTimer.Tick += PlayVideoTimerOnTick;
        }

        /// <summary>
        /// Converts the current time code to clock time. For example, time code 250 with a 40000 µs
        /// interval gives 250 × 40000 / 1000 = 10000 ms, shown as 00:00:10.000. The hh field is the
        /// hours component only, so whole days are not shown.
        /// </summary>
        private void PlayVideoTimerOnTick(object sender, System.EventArgs eventArgs)
        {
            var timeCode = BHReplayWpfHost.GetTimeCode();
            timelineSlider.Value = timeCode;
            var ms = timeCode * BHReplayWpfHost.TimecodeIntervallInMicroSecs / 1000;
            var ts = new System.TimeSpan(0, 0, 0, 0, (int)ms);
            timelineTB.Text = ts.ToString("hh\\:mm\\:ss\\.fff");
        }

        private void VideoFinished(object sender, System.EventArgs eventArgs)
        {
            var timeCode = BHReplayWpfHost.GetTimeCode();
            var isPlaying = BHReplayWpfHost.IsPlaying;
            // Reuses the stop handler so the timer, slider, status and icon reset exactly as they
            // do for a user stop.
            vm_StopRequested(this, eventArgs);
        }

        private void GetTCButton_OnClick(object sender, RoutedEventArgs e)
        {
            TcTextBlock.Text = BHReplayWpfHost.GetTimeCode().ToString();
        }

        private void SetTCButton_OnClick(object sender, RoutedEventArgs e)
        {
            int timeCode;
            // Text that is not an integer is ignored without feedback.
            if (int.TryParse(TcTextBox.Text, out timeCode))
            {
                BHReplayWpfHost.SeekTimeCode(timeCode);
            }
        }

        /// <summary>
        /// Shows the range as "(start,end)". The host marks an unknown bound with int.MinValue, so
        /// a missing end appears as, for example, "(120,NA)".
        /// </summary>
        private void GetTCRangeButton_OnClick(object sender, RoutedEventArgs e)
        {
            System.Tuple<int, int> timeCodeRange = BHReplayWpfHost.GetTimeCodeRange();
            var returnString = new StringBuilder();
            returnString.Append("(");
            if (timeCodeRange.Item1 > int.MinValue)
            {
                returnString.Append(timeCodeRange.Item1);
            }
            else
            {
                returnString.Append("NA");
            }
            returnString.Append(",");
            if (timeCodeRange.Item2 > int.MinValue)
            {
                returnString.Append(timeCodeRange.Item2);
            }
            else
            {
                returnString.Append("NA");
            }
            returnString.Append(")");
            TcRangeTextBlock.Text = returnString.ToString();
        }

        /// <summary>
        /// Ties up signals in View Model with commands/events in this View.
        /// </summary>
        private void VideoPlayerUI_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching the old view model first stops it from driving this view after a
            // rebinding.
            if (e.OldValue != null)
            {
                var oldVm = e.OldValue as VideoPlayerViewModel;
                if (oldVm != null)
                {
                    oldVm.OpenRequested -= vm_OpenRequested;
                    oldVm.CloseRequested -= vm_CloseRequested;
                    oldVm.PlayOrPauseRequested -= vm_PlayOrPauseRequested;
                    oldVm.StopRequested -= vm_StopRequested;
                    oldVm.FastForwardRequested -= vm_FastForwardRequested;
                    oldVm.FastBackwardRequested -= vm_FastBackwardRequested;
                    oldVm.SlowForwardRequested -= vm_SlowForwardRequested;
                    oldVm.SlowBackwardRequested -= vm_SlowBackwardRequested;
                }
            }
            if (e.NewValue != null)
            {
                var newVm = e.NewValue as VideoPlayerViewModel;
                if (newVm != null)
                {
                    newVm.OpenRequested += vm_OpenRequested;
                    newVm.CloseRequested += vm_CloseRequested;
                    newVm.PlayOrPauseRequested += vm_PlayOrPauseRequested;
                    newVm.StopRequested += vm_StopRequested;
                    newVm.FastForwardRequested += vm_FastForwardRequested;
                    newVm.FastBackwardRequested += vm_FastBackwardRequested;
                    newVm.SlowForwardRequested += vm_SlowForwardRequested;
                    newVm.SlowBackwardRequested += vm_SlowBackwardRequested;
                }
            }
        }

        private void vm_OpenRequested(object sender, System.EventArgs e)
        {
            var vm = sender as VideoPlayerViewModel;
            if (vm != null)
            {
                string fileName = vm.FilePath;
                // A return of 0 means success; any other value is treated as a Win32 error code.
                int loadVideoResult = BHReplayWpfHost.LoadVideo(fileName);
                if (loadVideoResult == 0)
                {
                    // Start timeCode range extraction.
                    TcExtractionLabel.Content = "TC's ... ↺";
                    TcExtractionLabel.Foreground = Brushes.Red;
                    // The handler removes itself once the range arrives, so each successful load
                    // expects one range notification.
                    BHReplayWpfHost.TimeCodeRangeDetermined += TimeCodeRangeDetermined;
                    vm.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.Stopped;
                }
                else
                {
                    var exception = new Win32Exception(loadVideoResult);
                    vm.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.NoVideo;
                    // The exception is thrown from inside the view model's OpenRequested event, so
                    // it reaches whatever code raised that request. The status is set to NoVideo
                    // before the throw.
                    throw new FileLoadException($"Could not load video file {fileName}\r\n{exception.Message}");
                }
            }
        }

        private void TimeCodeRangeDetermined(object sender, TimeCodeRangeEventArgs timeCodeRangeEventArgs)
        {
            // Only a Win32BHReplayWpfHost sender updates the slider and unsubscribes; any other
            // sender is ignored.
            var host = sender as Win32BHReplayWpfHost;
            if (host != null)
            {
                // The slider's range is in time codes, from the first to the last frame time code
                // the host found.
                timelineSlider.Minimum = timeCodeRangeEventArgs.StartTimeCode;
                timelineSlider.Maximum = timeCodeRangeEventArgs.EndTimeCode;
                timelineSlider.Value = timeCodeRangeEventArgs.StartTimeCode;
                TcExtractionLabel.Content = "TC's ✔";
                TcExtractionLabel.Foreground = Brushes.Green;
                host.TimeCodeRangeDetermined -= TimeCodeRangeDetermined;
            }
        }

        /// <summary>
        /// Puts the slider back to its default 0–100 range, since no video range applies after
        /// closing.
        /// </summary>
        private void vm_CloseRequested(object sender, System.EventArgs e)
        {
            timelineSlider.Minimum = 0;
            timelineSlider.Maximum = 100;
            timelineSlider.Value = 0;
        }

        private void vm_PlayOrPauseRequested(object sender, System.EventArgs e)
        {
            var vm = DataContext as VideoPlayerViewModel;
            if (vm != null)
            {
                // The view model's IsPlaying decides which way the button toggles.
                if (vm.IsPlaying)
                {
                    PauseRequested(vm);
                }
                else
                {
                    PlayRequested(vm);
                }
            }
        }

        private void PlayRequested(VideoPlayerViewModel vm)
        {
            BHReplayWpfHost.Play();
            vm.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.Playing;
            // Polling starts only after Play has been called, so ticks read a running video.
            playVideoTimer.Start();
            // The icon is looked up in resources and swapped only when it is found and differs
            // from the current one.
            var pauseIcon = TryFindResource("PauseIcon");
            if (pauseIcon != null && playButton.Content != pauseIcon)
            {
                playButton.Content = pauseIcon;
            }
        }

        private void PauseRequested(VideoPlayerViewModel vm)
        {
            // The timer stops before Pause so that a late tick cannot move the slider after it has
            // been set to the paused position.
            playVideoTimer.Stop();
            BHReplayWpfHost.Pause();
            // Update slider to current time in video.
            var timeCode = BHReplayWpfHost.GetTimeCode();
            timelineSlider.Value = timeCode;
            vm.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.Paused;
            var playIcon = TryFindResource("PlayIcon");
            if (playIcon != null && playButton.Content != playIcon)
            {
                playButton.Content = playIcon;
            }
        }

        private void vm_StopRequested(object sender, System.EventArgs e)
        {
            playVideoTimer.Stop();
            BHReplayWpfHost.Stop();
            // Minimum holds the start time code once a range is known, and 0 otherwise.
            timelineSlider.Value = timelineSlider.Minimum;
            var vm = DataContext as VideoPlayerViewModel;
            if (vm != null)
            {
                vm.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.Stopped;
                var playIcon = TryFindResource("PlayIcon");
                if (playIcon != null && playButton.Content != playIcon)
                {
                    playButton.Content = playIcon;
                }

            }
            // In order to automatically update CommandManagers "CanExecute" predicates after StopRequested is exectued successfully.
            // Various commands and their buttons depend on the state of IsPlaying (Is not necessarily PlayerStatus, which is more fine grained), and should be updated.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Seeks only when not playing; while playing, the timer sets the slider, and seeking here
        /// would fight the running video. The time text uses the same time-code-to-milliseconds
        /// conversion as the timer tick.
        /// </summary>
        private void SeekToTimeCode(object sender, RoutedPropertyChangedEventArgs<double> args)
        {
            if (BHReplayWpfHost.IsPlaying)
            {
                return;
            }
            var timeCode = (int)timelineSlider.Value;
            var ms = timeCode * BHReplayWpfHost.TimecodeIntervallInMicroSecs / 1000;
            var ts = new System.TimeSpan(0, 0, 0, 0, (int)ms);
            timelineTB.Text = ts.ToString("hh\\:mm\\:ss\\.fff");
            BHReplayWpfHost.SeekTimeCode(timeCode);
        }

        /// <summary>
        /// While playing, the step seeks the host directly from its live time code. Otherwise it
        /// moves the slider value. Both paths clamp at 0: a time code of 120 stepped back by 50
        /// gives 70, and 30 stepped back by 50 gives 0.
        /// </summary>
        private void decrementTC(int decrementValue)
        {
            if (BHReplayWpfHost.IsPlaying == true)
            {
                long lastTimeCode = BHReplayWpfHost.GetTimeCode();
                if (decrementValue < lastTimeCode)
                {
                    lastTimeCode = lastTimeCode - decrementValue;
                }
                else
                {
                    lastTimeCode = 0;
                }
                BHReplayWpfHost.SeekTimeCode((int)lastTimeCode);
            }
            else
            {
                if (decrementValue < timelineSlider.Value)
                {
                    timelineSlider.Value -= decrementValue;
                }
                else
                {
                    timelineSlider.Value = 0;
                }
            }

            // IsChecked is nullable; a null or false value skips the sync.
            if (addSyncToStepping.IsChecked.HasValue)
            {
                if (addSyncToStepping.IsChecked.Value)
                {
                    var vm = DataContext as VideoPlayerViewModel;
                    if (vm != null)
                    {
                        vm.SyncCurrentTimestamp();
                    }
                }
            }
        }

        /// <summary>
        /// The mirror of decrementTC, clamped at the slider Maximum. For example, with Maximum
        /// 1000, a time code of 980 stepped forward by 50 fails the check 950 &gt; 980, so the
        /// result is 1000.
        /// </summary>
        private void incrementTC(int incrementValue)
        {
            if (BHReplayWpfHost.IsPlaying == true)
            {
                long lastTimeCode = BHReplayWpfHost.GetTimeCode();
                if ((int)timelineSlider.Maximum - incrementValue > lastTimeCode)
                {
                    lastTimeCode = lastTimeCode + incrementValue;
                }
                else
                {
                    lastTimeCode = (int)timelineSlider.Maximum;
                }
                BHReplayWpfHost.SeekTimeCode((int)lastTimeCode);
            }
            else
            {
                if (timelineSlider.Maximum - incrementValue > timelineSlider.Value)
                {
                    timelineSlider.Value += incrementValue;
                }
                else
                {
                    timelineSlider.Value = timelineSlider.Maximum;
                }
            }
            if (addSyncToStepping.IsChecked.HasValue)
            {
                if (addSyncToStepping.IsChecked.Value)
                {
                    var vm = DataContext as VideoPlayerViewModel;
                    if (vm != null)
                    {
                        vm.SyncCurrentTimestamp();
                    }
                }
            }
        }

        /// <summary>
        /// The view model's step requests and the step buttons share the same four step helpers and
        /// sizes.
        /// </summary>
        private void vm_FastForwardRequested(object sender, System.EventArgs e)
        {
            incrementTC(FastIncrementDecrementValue);
        }

        private void vm_FastBackwardRequested(object sender, System.EventArgs e)
        {
            decrementTC(FastIncrementDecrementValue);
        }

        private void vm_SlowForwardRequested(object sender, System.EventArgs e)
        {
            incrementTC(SlowIncrementValue);
        }

        private void vm_SlowBackwardRequested(object sender, System.EventArgs e)
        {
            decrementTC(SlowDecrementValue);
        }

        private void DecTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            decrementTC(FastIncrementDecrementValue);
        }

        private void IncTimeButton_OnClick(object sender, RoutedEventArgs e)
        {
            incrementTC(FastIncrementDecrementValue);
        }

        private void PrevTimeCountButton_OnClick(object sender, RoutedEventArgs e)
        {
            decrementTC(SlowDecrementValue);
        }

        private void NextTimeCountButton_OnClick(object sender, RoutedEventArgs e)
        {
            incrementTC(SlowIncrementValue);
        }

        private void SyncDataButton_OnClick(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as VideoPlayerViewModel;
            if (vm != null)
            {
                vm.SyncCurrentTimestamp();
            }
        }

        /// <summary>
        /// Syncs after a left-button release on the slider, so a drag or click on the timeline can
        /// sync in the same way a step does.
        /// </summary>
        private void TimelineSlider_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            if (addSyncToStepping.IsChecked.HasValue)
            {
                if (addSyncToStepping.IsChecked.Value)
                {
                    var vm = DataContext as VideoPlayerViewModel;
                    if (vm != null)
                    {
                        vm.SyncCurrentTimestamp();
                    }
                }
            }
        }

        /// <summary>
        ///     Saves annotation text in view model.
        /// </summary>
        private void OnPopupOKClick(object sender, RoutedEventArgs e)
        {
            // The popup closes before the text is saved, and the text box is cleared so the next
            // annotation starts empty. If there is no view model, the text is dropped.
            AnnotationPopup.IsOpen = false;

            (DataContext as VideoPlayerViewModel)?.SaveAnnotation(AnnotationTextBox.Text);
            AnnotationTextBox.Text = "";
        }


        /// <summary>
        /// Closes popup and does not save the entered annotation text.
        /// </summary>
        private void OnPopupCancelClick(object sender, RoutedEventArgs e)
        {
            // The text is cleared without saving, so a cancelled entry does not reappear the next
            // time the popup opens.
            AnnotationPopup.IsOpen = false;
            AnnotationTextBox.Text = "";
        }
    }
}
