/*
 * Formats voltage axis tick and cursor labels by dividing each chart value by the unit factor of
 * the VoltageResolutionInterval passed in. The factor is read on every call, so selecting another
 * step on that shared instance changes the labels without a new formatter.
 */
using System;
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace BetaScreen
{
    public class VoltageAxisLabelFormatter : SciChart.Charting.Visuals.Axes.LabelProviders.LabelProviderBase
    {
        private VoltageResolutionInterval voltageResolutionInterval;
        public VoltageAxisLabelFormatter(VoltageResolutionInterval currentVoltageResolutionInterval)
        {
            voltageResolutionInterval = currentVoltageResolutionInterval;
        }

        public override ITickLabelViewModel CreateDataContext(IComparable dataValue)
        {
            var viewModel = new BranelorNumericTickLabelViewModel();
            return this.UpdateDataContext(viewModel, dataValue);
        }

        public override string FormatLabel(IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double)); ;
            // Example: with the 5mV step selected, the factor is 1000, so 2500 prints as "2.5";
            // "0.###" keeps at most three decimals.
            value = value / voltageResolutionInterval.ActualUnitFactor;
            return value.ToString("0.###");
        }

        public override string FormatCursorLabel(System.IComparable dataValue)
        {
            var value = (double)Convert.ChangeType(dataValue, typeof(double));
            value = value / voltageResolutionInterval.ActualUnitFactor;
            return value.ToString("0.###");
        }
    }
}
