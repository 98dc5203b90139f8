using System;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SweepAnalyzerParameterDisplay
{
    /// <summary>
    /// View model of the zoom display of the sweep parameters: the parameters of one channel over time; a
    /// click on a point goes to its sweep.
    /// </summary>
    public class SweepAnalyzerParameterZoomDisplayViewModel : ZoomDisplayViewModel
    {
        /// <summary>
        /// Raised when a point was clicked, with the time stamp of its sweep.
        /// </summary>
        public event Action<long> evtParameterDisplayPointClicked;

        /// <summary>
        /// Tells that the point of the sweep at the given time was clicked.
        /// </summary>
        /// <param name="time">the time stamp of the sweep</param>
        public void ParameterDisplayPointClicked(long time)
        {
            evtParameterDisplayPointClicked?.Invoke(time);
        }
    }
}
