using System.Collections.Generic;
using System.Linq;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeSorterDisplay.ViewModel
{
    /// <summary>
    /// View model of an overview of the spike sorter display: a plot per channel (or per unit) in which the
    /// spikes of each unit have their own color.
    /// </summary>
    public class SpikeSorterOverviewDisplayViewModel : OverviewDisplayViewModel
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        public SpikeSorterOverviewDisplayViewModel()
        {
            Units = new List<int>();
        }

        /// <summary>
        /// Gets the units shown.
        /// </summary>
        public List<int> Units { get; private set; }

        /// <summary>
        /// Gets the time before the spike in s.
        /// </summary>
        public double PreInterval { get; private set; }

        /// <summary>
        /// Gets the time after the spike in s.
        /// </summary>
        public double PostInterval { get; private set; }

        /// <summary>
        /// Sets the units shown.
        /// </summary>
        /// <param name="units">the units</param>
        public void SetUnits(List<int> units)
        {
            Units = units.ToList();
            OnChanged(nameof(Units));
        }

        /// <summary>
        /// Shows one unit per channel of the layout (the display of the units).
        /// </summary>
        public void SetUnits()
        {
            SetUnits(ChannelLayout != null ? ChannelLayout.Channels : new List<int>());
        }

        /// <summary>
        /// Sets the time axis from the begin to the end of a spike cutout.
        /// </summary>
        /// <param name="preInterval">time before the spike in s</param>
        /// <param name="postInterval">time after the spike in s</param>
        public void SetPreAndPostInterval(double preInterval, double postInterval)
        {
            PreInterval = preInterval;
            PostInterval = postInterval;
            SetXAxisRange(-preInterval, postInterval);
        }
    }
}
