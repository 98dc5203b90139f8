using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// View model of the display of the auxiliary (analog) channels of the raw data explorer.
    /// </summary>
    public class AnalogDisplayViewModel : OverviewDisplayViewModel
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        public AnalogDisplayViewModel()
        {
            AuxiliaryData = new Dictionary<int, DataChunk<int>>();
        }

        /// <summary>
        /// Gets or sets the sample rate of the auxiliary data in Hz.
        /// </summary>
        public decimal AuxSampleRate { get; set; }

        /// <summary>
        /// Gets or sets the voltage of one ADC step of the auxiliary data.
        /// </summary>
        public decimal AuxAdcStepFactor { get; set; }

        /// <summary>
        /// Gets the auxiliary data shown, by channel.
        /// </summary>
        public Dictionary<int, DataChunk<int>> AuxiliaryData { get; private set; }

        /// <summary>
        /// Arranges the plots as the auxiliary channels and shows the time window from the given begin on.
        /// </summary>
        /// <param name="auxiliaryMeaLayout">the layout of the auxiliary channels</param>
        /// <param name="timeOffsetInMilliSec">begin of the time window in ms</param>
        public void SetLayout(MeaLayout auxiliaryMeaLayout, long timeOffsetInMilliSec)
        {
            SetLayout(auxiliaryMeaLayout?.GetDisplayElectrodeArrayLayout(0));
            SetXAxisRange(timeOffsetInMilliSec / 1000.0, XAxisMaximum - XAxisMinimum + timeOffsetInMilliSec / 1000.0);
        }
    }
}
