using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using System.Windows;
using System.Windows.Controls;
using static BetaScreen.DataDisplays.RawDataOverviewDisplayViewModel;

namespace BetaScreen.DataDisplays
{
    /// <summary>
    /// Interaction logic for RawDataOverviewDisplayUI.xaml
    /// </summary>
    public partial class RawDataOverviewDisplayUI : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RawDataOverviewDisplayUI"/> class.
        /// </summary>
        public RawDataOverviewDisplayUI()
        {
            // Named elements such as SciChartSurface are assigned here, so the handlers below must
            // be attached afterwards.
            this.InitializeComponent();

            //Forward mouse clicked to ViewModel
            this.SciChartSurface.PreviewMouseLeftButtonUp += (e, a) =>
            {
                // The DataContext may be unset or of another type; the cast then yields null and
                // the click is dropped.
                var vm = this.DataContext as RawDataOverviewDisplayViewModel;
                vm?.NotifyElectrodeDisplayClicked();
            };


            //Fixes some issues with display that for some reason wasn't updated on visible range changes.
            this.ThresholdRising.IsHiddenChanged += (x, y) => UpdateDisplay();
            // Only a FontSize change forces a redraw; the threshold's other property changes are
            // ignored here.
            this.ThresholdRising.PropertyChanged += (x,y) => { if (y.PropertyName == "FontSize") this.UpdateDisplay(); };
            this.ThresholdFalling.IsHiddenChanged += (x, y) => UpdateDisplay();
            this.ThresholdFalling.PropertyChanged += (x, y) => { if (y.PropertyName == "FontSize") this.UpdateDisplay(); };
        }

        /// <summary>
        /// UpdateDisplay is needed to fix an issue with sometimes not updating the display correctly.
        /// </summary>
        private void UpdateDisplay()
        {
            this.SciChartSurface.InvalidateElement();
        }
    }
}
