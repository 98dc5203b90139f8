using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// View model of the overview of the raw data explorer: the electrodes of one array in the time window.
    /// </summary>
    public class ExplorerOverviewDisplayViewModel : OverviewDisplayViewModel
    {
        /// <summary>
        /// Arranges the channel plots as the electrodes of the array and shows the time window and voltage range.
        /// </summary>
        /// <param name="meaLayout">the MEA layout</param>
        /// <param name="arrayIndex">index of the array shown</param>
        /// <param name="timeOffsetInMilliSec">begin of the time window in ms</param>
        /// <param name="timeIntervalInMilliSec">width of the time window in ms</param>
        /// <param name="voltageResolutionInterval">the voltage range</param>
        public void SetLayout(MeaLayout meaLayout, int arrayIndex, long timeOffsetInMilliSec, int timeIntervalInMilliSec, VoltageResolutionInterval voltageResolutionInterval)
        {
            SetLayout(meaLayout?.GetDisplayElectrodeArrayLayout(arrayIndex));
            SetXAxisRange(timeOffsetInMilliSec / 1000.0, (timeOffsetInMilliSec + timeIntervalInMilliSec) / 1000.0);
            SetVoltageRange(-voltageResolutionInterval.ActualValueInMicroVolt, voltageResolutionInterval.ActualValueInMicroVolt);
        }
    }
}
