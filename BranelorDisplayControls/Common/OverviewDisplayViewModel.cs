using Branelor.MeaConfigurations;
using SciChart.Data.Model;
using WelraTra.Plots.Series;

namespace BranelorDisplayControls.Common
{
    /// <summary>
    /// View model of an overview display: one channel plot per electrode, arranged as the electrode layout.
    /// </summary>
    public class OverviewDisplayViewModel : DisplayViewModelBase
    {
        private IChannelLayoutDescription channelLayout;

        /// <summary>
        /// Creates the view model; the voltage range is ±100 µV.
        /// </summary>
        public OverviewDisplayViewModel()
        {
            VoltageRange = new DoubleRange(-100, 100);
        }

        /// <summary>
        /// Gets the layout of the channel plots; null if no layout is set.
        /// </summary>
        public IChannelLayoutDescription ChannelLayout
        {
            get { return channelLayout; }
        }

        /// <summary>
        /// Gets the voltage range of the channel plots.
        /// </summary>
        public DoubleRange VoltageRange { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array; null removes the layout.
        /// </summary>
        /// <param name="displayLayout">the display layout of the electrode array</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout)
        {
            SetLayout(displayLayout != null ? ChannelDisplayLayoutDescriptionFactory.GetFromElectrodeArrayLayout(displayLayout) : null);
        }

        /// <summary>
        /// Arranges the channel plots as given; null removes the layout.
        /// </summary>
        /// <param name="layout">the channel layout</param>
        public virtual void SetLayout(IChannelLayoutDescription layout)
        {
            channelLayout = layout;
            OnChanged(nameof(ChannelLayout));
        }

        /// <summary>
        /// Sets the voltage range of the channel plots.
        /// </summary>
        /// <param name="minimum">lower bound</param>
        /// <param name="maximum">upper bound</param>
        public void SetVoltageRange(double minimum, double maximum)
        {
            VoltageRange.SetMinMax(minimum, maximum);
            OnChanged(nameof(VoltageRange));
        }
    }
}
