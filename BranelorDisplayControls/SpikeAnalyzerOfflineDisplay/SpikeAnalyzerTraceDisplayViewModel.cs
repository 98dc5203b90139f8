using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalteLio.Parameter;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;

namespace BranelorDisplayControls.SpikeAnalyzerOfflineDisplay
{
    /// <summary>
    /// The spike analyzer parameters of one channel over time: one series per parameter, in the order of
    /// <see cref="EnAllSpikeAnalyzerParameter"/>; X is the time stamp of the spike (or bin) in s.
    /// </summary>
    public class SpikeAnalyzerTraceDisplayViewModel
    {
        /// <summary>
        /// Creates the empty series of a channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public SpikeAnalyzerTraceDisplayViewModel(int hardwareID)
        {
            HardwareID = hardwareID;
            RenderableSeriesViewModels = new ObservableCollection<IRenderableSeriesViewModel>();
            for (int i = 0; i < Enum.GetValues(typeof(EnAllSpikeAnalyzerParameter)).Length; i++)
            {
                RenderableSeriesViewModels.Add(new LineRenderableSeriesViewModel { DataSeries = new XyDataSeries<double, double>() });
            }
        }

        /// <summary>
        /// Gets the hardware ID of the channel.
        /// </summary>
        public int HardwareID { get; private set; }

        /// <summary>
        /// Gets the series, one per parameter.
        /// </summary>
        public ObservableCollection<IRenderableSeriesViewModel> RenderableSeriesViewModels { get; private set; }

        /// <summary>
        /// Appends the parameter values of spikes (or bins).
        /// </summary>
        /// <param name="analyzerData">the values; time stamps in µs</param>
        public void Append(List<SpikeAnalyzerData> analyzerData)
        {
            foreach (var data in analyzerData)
            {
                double time = data.timestamp / 1000000.0;
                SeriesOf(EnAllSpikeAnalyzerParameter.Isi).Append(time, data.isi);
                SeriesOf(EnAllSpikeAnalyzerParameter.Frequency).Append(time, data.frequency);
                SeriesOf(EnAllSpikeAnalyzerParameter.Number).Append(time, data.number);
            }
        }

        /// <summary>
        /// Removes the values of all series.
        /// </summary>
        public void Clear()
        {
            foreach (var series in RenderableSeriesViewModels)
            {
                series.DataSeries.Clear();
            }
        }

        private XyDataSeries<double, double> SeriesOf(EnAllSpikeAnalyzerParameter parameter)
        {
            return (XyDataSeries<double, double>)RenderableSeriesViewModels[(int)parameter].DataSeries;
        }
    }
}
