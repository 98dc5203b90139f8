using System.Collections.Generic;
using Xunit;
using ZalveZa;

namespace SolneNor.Tests.ZalveZa
{
    /// <summary>
    /// The view model beneath VideoPlayer.HandleSyncOutportMessage (the instrument and the player control cannot load
    /// here). Seeking to a TimeChanged time code and the answers on the sync port go through the player control and the
    /// instrument, and are not run here.
    /// </summary>
    public class VideoPlayerViewModelTests
    {
        [Fact]
        public void OpenAsksTheViewToLoadTheVideoAndCloseStopsAndClosesIt()
        {
            var viewModel = new VideoPlayerViewModel(null);
            var requests = new List<string>();
            viewModel.OpenRequested += (s, e) => requests.Add("Open " + ((VideoPlayerViewModel)s).FilePath + " " + viewModel.Duration);
            viewModel.StopRequested += (s, e) => requests.Add("Stop");
            viewModel.CloseRequested += (s, e) => requests.Add("Close");

            // the Open message: duration, then the file
            viewModel.Duration = 3600000;
            // Setting FilePath raises OpenRequested. Duration is set first because the handler
            // reads it at that moment.
            viewModel.FilePath = "cage2.avi";

            // the view has loaded the video and plays it
            viewModel.PlayerStatus = VideoPlayerViewModel.PlayerStatusType.Playing;

            // the Close message
            viewModel.CloseFile();

            // CloseFile on a playing video asks for Stop before Close.
            Assert.Equal(new[] { "Open cage2.avi 3600000", "Stop", "Close" }, requests);
            Assert.Equal(VideoPlayerViewModel.PlayerStatusType.NoVideo, viewModel.PlayerStatus);
            Assert.False(viewModel.IsPlaying);
            Assert.Null(viewModel.FilePath);
            // With no video loaded, play/pause cannot run.
            Assert.False(viewModel.PlayOrPauseCommand.CanExecute(null));
        }
    }
}
