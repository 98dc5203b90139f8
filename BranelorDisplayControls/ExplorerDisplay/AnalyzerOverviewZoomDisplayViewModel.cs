using System;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// Base of the explorer displays: an overview, a zoom display showing a time window of the recording, and a
    /// range display showing the whole recording.
    /// </summary>
    public class AnalyzerOverviewZoomDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// The range display.
        /// </summary>
        protected readonly ExplorerRangeDisplayViewModel rangeDisplayViewModel;

        private readonly DisplayViewModelBase zoomDisplayViewModel;
        private long timeOffsetInMilliSec;
        private int timeIntervalInMilliSec;

        /// <summary>
        /// Creates the view model; the time window is one second from the start.
        /// </summary>
        /// <param name="zoomDisplayViewModel">the zoom display whose time axis shows the window</param>
        public AnalyzerOverviewZoomDisplayViewModel(DisplayViewModelBase zoomDisplayViewModel)
        {
            this.zoomDisplayViewModel = zoomDisplayViewModel;
            rangeDisplayViewModel = new ExplorerRangeDisplayViewModel();
            timeIntervalInMilliSec = 1000;
            ActualVoltageResolutionInterval = new VoltageResolutionInterval();
        }

        /// <summary>
        /// Raised when the time window was moved, with the new window.
        /// </summary>
        public event Action<AxisPositionEventArgs> EvtNewXAxisPosition;

        /// <summary>
        /// Gets or sets the begin of the time window in ms.
        /// </summary>
        public long TimeOffsetInMilliSec
        {
            get { return timeOffsetInMilliSec; }
            set
            {
                timeOffsetInMilliSec = value;
                OnChanged(nameof(TimeOffsetInMilliSec));
                OnChanged(nameof(TimeOffsetInSec));
            }
        }

        /// <summary>
        /// Gets or sets the width of the time window in ms.
        /// </summary>
        public int TimeIntervalInMilliSec
        {
            get { return timeIntervalInMilliSec; }
            set
            {
                timeIntervalInMilliSec = value;
                OnChanged(nameof(TimeIntervalInMilliSec));
                OnChanged(nameof(TimeIntervalInSec));
            }
        }

        /// <summary>
        /// Gets the begin of the time window in s.
        /// </summary>
        public double TimeOffsetInSec
        {
            get { return timeOffsetInMilliSec / 1000.0; }
        }

        /// <summary>
        /// Gets the width of the time window in s.
        /// </summary>
        public double TimeIntervalInSec
        {
            get { return timeIntervalInMilliSec / 1000.0; }
        }

        /// <summary>
        /// Gets or sets the voltage range of the overview.
        /// </summary>
        public VoltageResolutionInterval ActualVoltageResolutionInterval { get; set; }

        /// <summary>
        /// Gets or sets the directory the display exports to by default.
        /// </summary>
        public string DefaultExportDataDirectory { get; set; }

        /// <summary>
        /// Shows the time window on the time axis of the zoom display.
        /// </summary>
        public void SetXRange()
        {
            zoomDisplayViewModel.SetXAxisRange(TimeOffsetInSec, TimeOffsetInSec + TimeIntervalInSec);
        }

        /// <summary>
        /// Moves the time window to begin at the given time.
        /// </summary>
        /// <param name="startTime">begin of the window in µs</param>
        /// <param name="notify">whether <see cref="EvtNewXAxisPosition"/> is raised, so the explorer reads the window</param>
        public void SetXRange(double startTime, bool notify)
        {
            TimeOffsetInMilliSec = (long)(startTime / 1000);
            SetXRange();
            if (notify)
            {
                EvtNewXAxisPosition?.Invoke(new AxisPositionEventArgs(TimeOffsetInMilliSec, TimeOffsetInMilliSec + TimeIntervalInMilliSec));
            }
        }

        /// <summary>
        /// Sets the time range of the recording shown by the range display.
        /// </summary>
        /// <param name="minimum">begin in s</param>
        /// <param name="maximum">end in s</param>
        public void SetXAxisTotalRangeInSec(double minimum, double maximum)
        {
            rangeDisplayViewModel.SetXAxisTotalRange(minimum, maximum);
        }
    }
}
