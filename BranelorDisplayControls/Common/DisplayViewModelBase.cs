using WpfTools.MVVM;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// Base of the display view models: the visible range of the time axis.
    /// </summary>
    public class DisplayViewModelBase : ViewModelBase
    {
        private double xAxisMinimum;
        private double xAxisMaximum;

        /// <summary>
        /// Gets the begin of the visible time range.
        /// </summary>
        public double XAxisMinimum
        {
            get { return xAxisMinimum; }
        }

        /// <summary>
        /// Gets the end of the visible time range.
        /// </summary>
        public double XAxisMaximum
        {
            get { return xAxisMaximum; }
        }

        /// <summary>
        /// Sets the visible time range.
        /// </summary>
        /// <param name="minimum">begin of the range</param>
        /// <param name="maximum">end of the range</param>
        public void SetXAxisRange(double minimum, double maximum)
        {
            xAxisMinimum = minimum;
            xAxisMaximum = maximum;
            OnChanged(nameof(XAxisMinimum));
            OnChanged(nameof(XAxisMaximum));
        }
    }
}
