using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.ExplorerDisplay;

namespace BranelorDisplayControls.SweepExplorerDisplay
{
    /// <summary>
    /// View model of the display of the sweep explorer: the sweeps shown on top of each other per channel, and
    /// the position of the first sweep in the range display.
    /// </summary>
    public class SweepExplorerDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// Creates the view model with the settings of the explorer.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public SweepExplorerDisplayViewModel(SweepExplorerDisplaySettings settings)
        {
            Settings = settings;
            SweepOverviewDisplayViewModel = new OverviewDisplayViewModel();
            SweepRangeDisplayViewModel = new ExplorerRangeDisplayViewModel();
            SweepData = new Dictionary<int, List<DataSegment<int>>>();
        }

        /// <summary>
        /// Raised when the user asks for the next or the previous sweeps.
        /// </summary>
        public event Action<SweepNavigateEventArgs> EvtSweepNavigate;

        /// <summary>
        /// Raised when the user moved to another time in the range display, with the time in µs as LeftPos.
        /// </summary>
        public event Action<AxisPositionEventArgs> EvtNewXAxisPosition;

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public SweepExplorerDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel SweepOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the range display.
        /// </summary>
        public ExplorerRangeDisplayViewModel SweepRangeDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the sweeps shown by channel.
        /// </summary>
        public Dictionary<int, List<DataSegment<int>>> SweepData { get; private set; }

        /// <summary>
        /// Gets the time before the trigger of a sweep, in µs.
        /// </summary>
        public long PreInterval { get; private set; }

        /// <summary>
        /// Gets the time after the trigger of a sweep, in µs.
        /// </summary>
        public long PostInterval { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array, with a time axis from the begin to the end of a sweep.
        /// </summary>
        /// <param name="meaLayout">the MEA layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="preIntervalInMilliSec">time before the trigger in ms</param>
        /// <param name="postIntervalInMilliSec">time after the trigger in ms</param>
        public void SetLayout(MeaLayout meaLayout, int arrayIndex, long preIntervalInMilliSec, long postIntervalInMilliSec)
        {
            SweepOverviewDisplayViewModel.SetLayout(meaLayout?.GetDisplayElectrodeArrayLayout(arrayIndex));
            SetXAxisRange(-preIntervalInMilliSec, postIntervalInMilliSec);
        }

        /// <summary>
        /// Shows the sweeps read for the channels, in place of those shown.
        /// </summary>
        /// <param name="segments">the sweeps by channel</param>
        /// <param name="preInterval">time before the trigger in µs</param>
        /// <param name="postInterval">time after the trigger in µs</param>
        public void AddSweepData(Dictionary<int, List<DataSegment<int>>> segments, long preInterval, long postInterval)
        {
            PreInterval = preInterval;
            PostInterval = postInterval;
            foreach (var channel in segments)
            {
                SweepData[channel.Key] = channel.Value;
            }

            OnChanged(nameof(SweepData));
        }

        /// <summary>
        /// Removes the sweeps of all channels.
        /// </summary>
        public void ClearAllData()
        {
            SweepData.Clear();
            OnChanged(nameof(SweepData));
        }

        /// <summary>
        /// Removes the sweeps of one channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public void ClearData(int hardwareID)
        {
            SweepData.Remove(hardwareID);
            OnChanged(nameof(SweepData));
        }

        /// <summary>
        /// Asks the explorer for the next or the previous sweeps.
        /// </summary>
        /// <param name="direction">direction to move in</param>
        public void NavigateSweeps(SweepNavigateEventArgs.EnDirection direction)
        {
            EvtSweepNavigate?.Invoke(new SweepNavigateEventArgs(direction, Settings.OverlayNumber));
        }

        /// <summary>
        /// Asks the explorer for the sweeps from the given time on.
        /// </summary>
        /// <param name="time">the time in µs</param>
        public void MoveTo(long time)
        {
            EvtNewXAxisPosition?.Invoke(new AxisPositionEventArgs(time, time));
        }
    }
}
