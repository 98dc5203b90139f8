using BranelorDisplayControls.Common;
using SciChart.Charting.Model.DataSeries;
using WelraTra.Plots.Series;

namespace BranelorDisplayControls
{
    /// <summary>
    /// Base of the view models of the displays that show electrode data: how a sample is scaled and
    /// which channel the zoom display shows.
    /// </summary>
    public class DataDisplayViewModel : DisplayViewModelBase
    {
        private decimal electrodeSampleRate;
        private decimal electrodeAdcStepFactor;
        private IChannelSeriesSet channelSeriesSet;
        private string channelPlotTitle;

        /// <summary>
        /// Gets or sets the sample rate of the electrode data in Hz.
        /// </summary>
        public decimal ElectrodeSampleRate
        {
            get { return electrodeSampleRate; }
            set
            {
                electrodeSampleRate = value;
                OnChanged(nameof(ElectrodeSampleRate));
            }
        }

        /// <summary>
        /// Gets or sets the voltage of one ADC step of the electrode data.
        /// </summary>
        public decimal ElectrodeAdcStepFactor
        {
            get { return electrodeAdcStepFactor; }
            set
            {
                electrodeAdcStepFactor = value;
                OnChanged(nameof(ElectrodeAdcStepFactor));
            }
        }

        /// <summary>
        /// Gets or sets the channel series the channel plot shows.
        /// </summary>
        public IChannelSeriesSet ChannelSeriesSet
        {
            get { return channelSeriesSet; }
            set
            {
                channelSeriesSet = value;
                OnChanged(nameof(ChannelSeriesSet));
            }
        }

        /// <summary>
        /// Gets or sets the title of the channel plot.
        /// </summary>
        public string ChannelPlotTitle
        {
            get { return channelPlotTitle; }
            set
            {
                channelPlotTitle = value;
                OnChanged(nameof(ChannelPlotTitle));
            }
        }

        /// <summary>
        /// Gets the channel display the zoom display shows; null if none.
        /// </summary>
        public DisplayIdent FocusedDisplay { get; private set; }

        /// <summary>
        /// Shows the given channel display in the zoom display.
        /// </summary>
        /// <param name="displayIdent">the channel display</param>
        public void SetFocusedChannelTo(DisplayIdent displayIdent)
        {
            FocusedDisplay = displayIdent;
            OnChanged(nameof(FocusedDisplay));
            OnFocusedChannelChanged();
        }

        /// <summary>
        /// Shows no channel in the zoom display.
        /// </summary>
        public void ResetFocusedChannel()
        {
            SetFocusedChannelTo(null);
        }

        /// <summary>
        /// Called after the focused channel changed.
        /// </summary>
        protected virtual void OnFocusedChannelChanged()
        {
        }

        /// <summary>
        /// Appends samples to a plot series: time in s, voltage scaled by the ADC step.
        /// </summary>
        /// <param name="series">the plot series</param>
        /// <param name="timeStamp">time stamp of the first sample in µs</param>
        /// <param name="samples">the samples, one sample period apart</param>
        /// <param name="sampleRate">the sample rate of the samples in Hz</param>
        protected void AppendSamples(XyDataSeries<double, double> series, long timeStamp, int[] samples, decimal sampleRate)
        {
            double samplePeriod = sampleRate > 0 ? 1000000.0 / (double)sampleRate : 0;
            using (series.SuspendUpdates())
            {
                for (int i = 0; i < samples.Length; i++)
                {
                    series.Append((timeStamp + i * samplePeriod) / 1000000.0, samples[i] * (double)ElectrodeAdcStepFactor);
                }
            }
        }
    }
}
