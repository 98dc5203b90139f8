using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace BetaScreen
{
    /// <summary>
    /// SciChart label provider that shows second-based axis values either as h:mm:ss or as
    /// milliseconds.
    /// </summary>
    public class TimeAxisLabelFormatter : LabelProviderBase
    {
        #region types
        public enum TimeFormatType
        {
            HoursMinutesSeconds,
            MilliSeconds
        }
        #endregion
        #region constants
        /// <summary>
        /// length of second in millisecond
        /// 1ms = 1/1000s = 0.001s
        /// </summary>
        private const double Millisecond = 1.0 / 1000.0;
        #endregion
        #region fields
        private TimeFormatType timeFormat;
        #endregion fields

        #region properties
        public TimeFormatType TimeFormat
        {
            get { return this.timeFormat; }
            set { this.timeFormat = value; }
        }
        #endregion properties

        #region constructors
        public TimeAxisLabelFormatter()
        {
             this.TimeFormat = TimeFormatType.HoursMinutesSeconds;
        }
        #endregion constructors

        /// <summary>
        /// Returns the time in seconds from the time value given by SciChart.
        /// The default formatter provides no multiplication.
        /// </summary>
        /// <param name="dataValue">Time value provided by SciChart.</param>
        /// <returns>Time value in second.</returns>
        protected virtual double GetTimeInSecondsFromValue(IComparable dataValue)
        {
            // normal mea basis time = seconds
            return (double) Convert.ChangeType(dataValue, typeof (double));
        }

        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var viewModel = new BranelorNumericTickLabelViewModel();
            return this.UpdateDataContext(viewModel, dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            return this.FormatTimeBasedOnTimeFormatType(dataValue);
        }

        /// <summary>
        /// The value first goes through the overridable GetTimeInSecondsFromValue, so a subclass
        /// can rescale its input. An unhandled format type yields an empty string.
        /// </summary>
        private string FormatTimeBasedOnTimeFormatType(IComparable t)
        {
            // first convert SciChart time to normal second-based MEA basis time
            double time = this.GetTimeInSecondsFromValue(t);

            switch (this.TimeFormat)
            {
                case TimeFormatType.HoursMinutesSeconds:
                   return FormatTimeIntoHhMmSs(time);

                case TimeFormatType.MilliSeconds:
                   return FormatTimeIntoMilliseconds(time);
            }

            return String.Empty;
        }

        /// <summary>
        /// Examples: 45.5 gives "45.5", 125.25 gives "2:05.25", and 3725.5 gives "1:02:05.5".
        /// </summary>
        private static string FormatTimeIntoHhMmSs(double t)
        {
            // 1 minute = 60 seconds.
            // if t < 1 minute
            if (t < 60)
            {
                // Values below one minute, including negative ones, use default double formatting
                // in the current culture, without padding.
                return $"{t}";
            }
            
            // if t < 1 hour
            if (t < 3600)
            {
                int min = (int) Math.Floor(t/60.0);
                t -= min*60;
                return $"{min}:{t:00.###}";
            }

            // if t >= 1 hour
            int h = (int) Math.Floor(t/3600.0);
            t -= h*3600;
            int m = (int) Math.Floor(t/60.0);
            t -= m*60;
            return $"{h}:{m:00}:{t:00.###}";
        }

        private static string FormatTimeIntoMilliseconds(double t)
        {
            // Example: 0.25 s gives "250".
            t = t * 1000;
            return $"{t}";
        }

        /// <summary>
        /// Formats the string displayed in the cursor label
        /// </summary>
        /// <param name="dataValue">The data point click by the cursor</param>
        /// <returns>Formated cursor label string</returns>
        public override string FormatCursorLabel(IComparable dataValue)
        {
            return this.FormatTimeBasedOnTimeFormatType(dataValue);
        }
    }
}
