using System.Collections.Generic;
using BranelorDisplayControls.Common;
using GalteLio.Parameter;

namespace BranelorDisplayControls.NetworkBurstAnalyzerParameterDisplay
{
    /// <summary>
    /// View model of the display of the network burst parameters of the selected array: the network bursts
    /// found and the values aggregated over them.
    /// </summary>
    public class NetworkBurstAnalyzerParameterDisplayViewModel : DisplayViewModelBase
    {
        private BurstAnalyzerAggregatedData aggregatedData;

        /// <summary>
        /// Creates the view model without settings (to preview the control).
        /// </summary>
        public NetworkBurstAnalyzerParameterDisplayViewModel() : this(new NetworkBurstAnalyzerParameterDisplaySettings())
        {
        }

        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public NetworkBurstAnalyzerParameterDisplayViewModel(NetworkBurstAnalyzerParameterDisplaySettings settings)
        {
            Settings = settings;
            AnalyzerParameters = new List<EnBurstAnalyzerParameter>();
            ParameterData = new Dictionary<int, List<BurstAnalyzerData>>();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public NetworkBurstAnalyzerParameterDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the parameters shown.
        /// </summary>
        public List<EnBurstAnalyzerParameter> AnalyzerParameters { get; private set; }

        /// <summary>
        /// Gets the index of the array shown.
        /// </summary>
        public int ArrayIndex { get; private set; }

        /// <summary>
        /// Gets the network bursts found by array.
        /// </summary>
        public Dictionary<int, List<BurstAnalyzerData>> ParameterData { get; private set; }

        /// <summary>
        /// Gets the values aggregated over the network bursts of an array; null before the first network burst.
        /// </summary>
        public BurstAnalyzerAggregatedData AggregatedData
        {
            get { return aggregatedData; }
        }

        /// <summary>
        /// Takes the settings of the display and the parameters shown.
        /// </summary>
        /// <param name="settings">the settings</param>
        /// <param name="analyzerParameters">the parameters shown</param>
        public void SetDisplaySettings(NetworkBurstAnalyzerParameterDisplaySettings settings, List<EnBurstAnalyzerParameter> analyzerParameters)
        {
            Settings = settings;
            AnalyzerParameters = analyzerParameters;
        }

        /// <summary>
        /// Shows the network bursts of an array.
        /// </summary>
        /// <param name="arrayIndex">index of the array</param>
        public void SetLayout(int arrayIndex)
        {
            ArrayIndex = arrayIndex;
            OnChanged(nameof(ArrayIndex));
        }

        /// <summary>
        /// Adds a network burst, to the array it was found in.
        /// </summary>
        /// <param name="analyzerData">the network burst; its ID is the array index</param>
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
        /// Takes the values aggregated over the network bursts of an array.
        /// </summary>
        /// <param name="burstAggregatedData">the values</param>
        public void SetAggregatedData(BurstAnalyzerAggregatedData burstAggregatedData)
        {
            aggregatedData = burstAggregatedData;
            OnChanged(nameof(AggregatedData));
        }

        /// <summary>
        /// Removes the network bursts and the aggregated values.
        /// </summary>
        public void ClearAllData()
        {
            ParameterData.Clear();
            aggregatedData = null;
            OnChanged(nameof(ParameterData));
            OnChanged(nameof(AggregatedData));
        }
    }
}
