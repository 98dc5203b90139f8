using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeSorterDisplay.ViewModel
{
    /// <summary>
    /// View model of the zoom display of the spike sorter: the sorted spikes of one channel.
    /// </summary>
    public class SpikeSorterZoomDisplayViewModel : ZoomDisplayViewModel
    {
        /// <summary>
        /// Sets the time axis from the begin to the end of a spike cutout.
        /// </summary>
        /// <param name="preInterval">time before the spike in s</param>
        /// <param name="postInterval">time after the spike in s</param>
        public void SetPreAndPostInterval(double preInterval, double postInterval)
        {
            SetXAxisRange(-preInterval, postInterval);
        }
    }
}
