/*
 * Builds the list of selectable time steps, each a pair of seconds and display text, and chooses
 * which entry starts out selected. The private setup takes the fixed steps up to a seconds limit,
 * with extra sub-second steps first in test mode, while the public InitTimeRange replaces the list
 * with caller-given values. The list reaches the base class through the TimeRange override, and
 * the index of the chosen step is stored in actualTimeRangeIndex.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace BetaScreen
{
    /// <summary>
    /// Class used to format and prepare temporal resolutions.
    /// </summary>
    public sealed class TimeResolutionInterval : TimeResolutionIntervalBase
    {
        private const decimal TickClockPeriodInSeconds = 1.0M;

        private List<Tuple<decimal, string>> timeRangeValues;

        /// <summary>
        /// Defaults to a 1 second selection, a 3600 second limit and no test mode, so all eight
        /// secondary steps are listed.
        /// </summary>
        public TimeResolutionInterval() : this(TickClockPeriodInSeconds, 3600, false)
        {
        }

        public TimeResolutionInterval(int maxSecondsLimit, bool testMode)
            : this(TickClockPeriodInSeconds, maxSecondsLimit, testMode)
        {
        }

        /// <summary>
        /// Sub second general time range denominations that are visible to the user across the application.
        /// </summary>
        private readonly List<decimal> subSecondsRange = new List<decimal> { 0.1M, 0.2M };

        /// <summary>
        /// Secondary general time range denominations that are visible to the user across the application.
        /// </summary>
        private readonly List<decimal> secondaryRange = new List<decimal>
        {
            0.5M, TickClockPeriodInSeconds, 2.5M, 5.0M, 10.0M, 15.0M, 30.0M, 60.0M
        };
        /// <summary>
        /// Field initializers run before this body, so both step lists are filled when
        /// InitTimeRange reads them.
        /// </summary>
        public TimeResolutionInterval(decimal timeValueInSeconds, int maxSecondsLimit, bool testMode)
        {
            InitTimeRange(timeValueInSeconds, maxSecondsLimit, testMode);
        }

        /// <summary>
        /// Basic time range formatting for frequently used seconds.
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        private static string FormatRangeString(decimal seconds)
        {
            // Values below one second are shown in milliseconds; for example, 0.5 becomes "500
            // ms".
            if (seconds < 1M)
            {
                return $"{seconds * 1000M:0.###} ms";
            }

            if (seconds < 60M)
            {
                // Prints the decimal as it is stored, so 2.5 becomes "2.5 sec".
                return $"{seconds} sec";
            }

            if (seconds < 60 * 60)
            {
                return $"{seconds / 60} min";
            }

            // Only a whole number of hours takes this branch.
            if ((seconds % (60 * 60)) is 0M)
            {
                return $"{seconds / (60 * 60)} hour";
            }

            return $"{seconds} ms";
        }
        private void InitTimeRange(decimal timeValueInSeconds, int maxSecondsLimit, bool testMode)
        {
            timeRangeValues = new List<Tuple<decimal, string>>();

            if (testMode)
            {
                // Sub-second steps go first, which keeps the list in ascending order ahead of the
                // secondary steps.
                foreach (var item in subSecondsRange)
                {
                    timeRangeValues.Add(new Tuple<decimal, string>(item, FormatRangeString(item)));
                }
            }

            foreach (var item in secondaryRange)
            {
                // Steps above the limit are left out; with a limit of 0, the 1 second fallback is
                // missing and the index below becomes -1.
                if (item <= maxSecondsLimit)
                {
                    timeRangeValues.Add(new Tuple<decimal, string>(item, FormatRangeString(item)));
                }
            }
            var val = TimeRange.FindIndex(x => x.Item1 == timeValueInSeconds);
            // An unknown selection falls back to the 1 second entry, or to -1 when that entry is
            // not in the list either.
            actualTimeRangeIndex = val < 0 ? TimeRange.FindIndex(x => x.Item1 == TickClockPeriodInSeconds) : val;
        }

        /// <summary>
        /// Lists the given values in the order supplied, with no limit check or sorting, and picks
        /// the selected one the same way as the private setup.
        /// </summary>
        public void InitTimeRange(List<decimal> timeValues, decimal selectedValue)
        {
            timeRangeValues = new List<Tuple<decimal, string>>();

            foreach (var item in timeValues)
            {
                timeRangeValues.Add(new Tuple<decimal, string>(item, FormatRangeString(item)));
            }
            var val = TimeRange.FindIndex(x => x.Item1 == selectedValue);
            actualTimeRangeIndex = val < 0 ? TimeRange.FindIndex(x => x.Item1 == TickClockPeriodInSeconds) : val;
        }

        protected override List<Tuple<decimal, string>> TimeRange => timeRangeValues;
    }
}
