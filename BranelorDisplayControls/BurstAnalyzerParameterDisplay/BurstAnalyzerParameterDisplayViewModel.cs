using System.Collections.Generic;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using GalteLio.Parameter;

namespace BranelorDisplayControls.BurstAnalyzerParameterDisplay
{
    /// <summary>
    /// View model of the display of the burst parameters: per channel the bursts found with their duration,
    /// spike count and spike frequency.
    /// </summary>
    public class BurstAnalyzerParameterDisplayViewModel : DisplayViewModelBase
    {
        private long maxTimestamp;

        /// <summary>
        /// Creates the view model without settings (to preview the control).
        /// </summary>
        public BurstAnalyzerParameterDisplayViewModel() : this(new BurstAnalyzerParameterDisplaySettings())
        {
        }

        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public BurstAnalyzerParameterDisplayViewModel(BurstAnalyzerParameterDisplaySettings settings)
        {
            Settings = settings;
            AnalyzerParameters = new List<EnBurstAnalyzerParameter>();
            BurstAnalyzerParameterOverviewDisplayViewModel = new OverviewDisplayViewModel();
            ParameterData = new Dictionary<int, List<BurstAnalyzerData>>();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public BurstAnalyzerParameterDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets or sets the parameters shown.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParameters { get; set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel BurstAnalyzerParameterOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the bursts found by channel.
        /// </summary>
        public Dictionary<int, List<BurstAnalyzerData>> ParameterData { get; private set; }

        /// <summary>
        /// Gets or sets the end of the time axis in µs.
        /// </summary>
        public long MaxTimestamp
        {
            get { return maxTimestamp; }
            set
            {
                maxTimestamp = value;
                OnChanged(nameof(MaxTimestamp));
            }
        }

        /// <summary>
        /// Takes the settings of the display and the parameters shown.
        /// </summary>
        /// <param name="settings">the settings</param>
        /// <param name="analyzerParameters">the parameters shown</param>
        public void SetDisplaySettings(BurstAnalyzerParameterDisplaySettings settings, List<EnBurstAnalyzerParameter> analyzerParameters)
        {
            Settings = settings;
            AnalyzerParameters = analyzerParameters;
        }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array.
        /// </summary>
        /// <param name="reinitialize">true to start anew with the layout</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="meaLayout">the MEA layout</param>
        public void SetLayout(bool reinitialize, int arrayIndex, MeaLayout meaLayout)
        {
            if (reinitialize && meaLayout != null)
            {
                BurstAnalyzerParameterOverviewDisplayViewModel.SetLayout(meaLayout.GetDisplayElectrodeArrayLayout(arrayIndex));
            }
        }

        /// <summary>
        /// Adds a burst that has ended, to the channel it was found in.
        /// </summary>
        /// <param name="analyzerData">the burst</param>
        public void AppendParameterData(BurstAnalyzerData analyzerData)
        {
            if (!ParameterData.TryGetValue(analyzerData.Hwid, out var bursts))
            {
                bursts = new List<BurstAnalyzerData>();
                ParameterData[analyzerData.Hwid] = bursts;
            }

            bursts.Add(analyzerData);
            OnChanged(nameof(ParameterData));
        }

        /// <summary>
        /// Removes the bursts of all channels.
        /// </summary>
        public void ClearAllData()
        {
            ParameterData.Clear();
            OnChanged(nameof(ParameterData));
        }
    }
}
