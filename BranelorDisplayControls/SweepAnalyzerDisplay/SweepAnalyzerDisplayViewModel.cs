using System.Collections.Generic;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SweepAnalyzerDisplay
{
    /// <summary>
    /// View model of the sweep display of the sweep analyzer: the sweeps of each channel with the regions of
    /// interest the parameters are taken from.
    /// </summary>
    public class SweepAnalyzerDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// Creates the view model without settings (to preview the control).
        /// </summary>
        public SweepAnalyzerDisplayViewModel() : this(new SweepAnalyzerDisplaySettings())
        {
        }

        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public SweepAnalyzerDisplayViewModel(SweepAnalyzerDisplaySettings settings)
        {
            Settings = settings;
            SweepAnalyzerOverviewDisplayViewModel = new OverviewDisplayViewModel();
            SweepAnalyzerZoomDisplayViewModel = new ZoomDisplayViewModel();
            Rois = new Dictionary<int, List<Roi>>();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public SweepAnalyzerDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel SweepAnalyzerOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public ZoomDisplayViewModel SweepAnalyzerZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the regions of interest by hardware ID.
        /// </summary>
        public Dictionary<int, List<Roi>> Rois { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array, with their regions of interest.
        /// </summary>
        /// <param name="displayLayout">the display layout of the array</param>
        /// <param name="rois">the regions of interest by hardware ID</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, Dictionary<int, List<Roi>> rois)
        {
            SweepAnalyzerOverviewDisplayViewModel.SetLayout(displayLayout);
            Rois = rois;
            OnChanged(nameof(Rois));
        }

        /// <summary>
        /// Removes the sweeps shown.
        /// </summary>
        public void ClearAllData()
        {
            SweepAnalyzerZoomDisplayViewModel.ClearData();
        }
    }
}
