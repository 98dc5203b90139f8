/*
 * Tick label view model that always reports no exponent for axis labels.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;

namespace BetaScreen
{
    public class BranelorNumericTickLabelViewModel : DefaultTickLabelViewModel
    {
        public override bool HasExponent
        {
            get { return false; }
        }
    }
}
