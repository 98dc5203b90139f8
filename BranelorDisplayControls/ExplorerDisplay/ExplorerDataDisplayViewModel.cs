using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Branelor.DataStream;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.EventExplorerDisplay;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// View model of the display of the raw data explorer: electrode data of the time window in the overview and
    /// the zoom display, the whole recording of the zoomed channel in the range display, the auxiliary data and
    /// the events of the selected event panel.
    /// </summary>
    public class ExplorerDataDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        private bool showAuxiliaryData;

        /// <summary>
        /// Creates the view model with the settings of the explorer.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public ExplorerDataDisplayViewModel(ExplorerDataDisplaySettings settings)
            : this(new ZoomDisplayViewModel(), settings)
        {
        }

        private ExplorerDataDisplayViewModel(ZoomDisplayViewModel zoomDisplayViewModel, ExplorerDataDisplaySettings settings)
            : base(zoomDisplayViewModel)
        {
            Settings = settings;
            TimeIntervalInMilliSec = (int)(settings.ExplorerTimeRangeInterval.ActualValueInSeconds * 1000);
            ExplorerZoomDisplayViewModel = zoomDisplayViewModel;
            ExplorerOverviewDisplayViewModel = new ExplorerOverviewDisplayViewModel();
            AnalogDisplayViewModel = new AnalogDisplayViewModel();
            ElectrodeData = new Dictionary<int, Dictionary<long, int[]>>();
            EventData = new List<EventPlotData>();
        }

        /// <summary>
        /// Raised when another channel was chosen for the zoom display.
        /// </summary>
        public event Action<DisplayIdent> EvtZoomChannelChanged;

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public ExplorerDataDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public ExplorerOverviewDisplayViewModel ExplorerOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display.
        /// </summary>
        public ZoomDisplayViewModel ExplorerZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the range display.
        /// </summary>
        public ExplorerRangeDisplayViewModel ExplorerRangeDisplayViewModel
        {
            get { return rangeDisplayViewModel; }
        }

        /// <summary>
        /// Gets the display of the auxiliary channels.
        /// </summary>
        public AnalogDisplayViewModel AnalogDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets or sets whether the auxiliary channels are shown.
        /// </summary>
        public bool ShowAuxiliaryData
        {
            get { return showAuxiliaryData; }
            set
            {
                showAuxiliaryData = value;
                OnChanged(nameof(ShowAuxiliaryData));
            }
        }

        /// <summary>
        /// Gets the electrode data of the time window: by channel, the samples by the time stamp of their first sample.
        /// </summary>
        public Dictionary<int, Dictionary<long, int[]>> ElectrodeData { get; private set; }

        /// <summary>
        /// Gets the events shown on the data.
        /// </summary>
        public List<EventPlotData> EventData { get; private set; }

        /// <summary>
        /// Adds the data of one channel; the data of the zoomed channel also goes to the zoom display.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="data">the samples by the time stamp of their first sample in µs</param>
        public void AddElectrodeRawData(int hardwareID, Dictionary<long, int[]> data)
        {
            if (!ElectrodeData.TryGetValue(hardwareID, out var channelData))
            {
                channelData = new Dictionary<long, int[]>();
                ElectrodeData[hardwareID] = channelData;
            }

            foreach (var chunk in data.OrderBy(c => c.Key))
            {
                channelData[chunk.Key] = chunk.Value;
                if (FocusedDisplay != null && FocusedDisplay.HardwareID == hardwareID)
                {
                    AppendSamples(ExplorerZoomDisplayViewModel.DataSeries, chunk.Key, chunk.Value, ElectrodeSampleRate);
                }
            }

            OnChanged(nameof(ElectrodeData));
        }

        /// <summary>
        /// Removes the electrode data of all channels.
        /// </summary>
        public void ClearElectrodeData()
        {
            ElectrodeData.Clear();
            ExplorerZoomDisplayViewModel.ClearData();
            OnChanged(nameof(ElectrodeData));
        }

        /// <summary>
        /// Removes the electrode data of one channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public void ClearElectrodeData(int hardwareID)
        {
            ElectrodeData.Remove(hardwareID);
            if (FocusedDisplay != null && FocusedDisplay.HardwareID == hardwareID)
            {
                ExplorerZoomDisplayViewModel.ClearData();
            }

            OnChanged(nameof(ElectrodeData));
        }

        /// <summary>
        /// Adds the data of the auxiliary channels.
        /// </summary>
        /// <param name="packets">the data by channel</param>
        public void AddAuxiliaryRawData(Dictionary<int, DataChunk<int>> packets)
        {
            foreach (var packet in packets)
            {
                AnalogDisplayViewModel.AuxiliaryData[packet.Key] = packet.Value;
            }
        }

        /// <summary>
        /// Removes the data of the auxiliary channels.
        /// </summary>
        public void ClearAuxiliaryData()
        {
            AnalogDisplayViewModel.AuxiliaryData.Clear();
        }

        /// <summary>
        /// Shows the resampled recording of the zoomed channel in the range display.
        /// </summary>
        /// <param name="resampledData">the resampled data</param>
        public void AddRangeDisplayData(List<ResampleMinMaxPoint<int>[]> resampledData)
        {
            ExplorerRangeDisplayViewModel.SetData(resampledData);
        }

        /// <summary>
        /// Shows the events of the given name on the data.
        /// </summary>
        /// <param name="eventName">name of the event panel selected</param>
        /// <param name="eventPlotItems">the event panels of the explorer</param>
        public void AddEventData(string eventName, ObservableCollection<EventPlotData> eventPlotItems)
        {
            EventData.AddRange(eventPlotItems.Where(item => item.EventName == eventName));
            OnChanged(nameof(EventData));
        }

        /// <summary>
        /// Shows no events on the data.
        /// </summary>
        public void ClearEventData()
        {
            EventData.Clear();
            OnChanged(nameof(EventData));
        }

        /// <inheritdoc />
        protected override void OnFocusedChannelChanged()
        {
            ExplorerZoomDisplayViewModel.DisplayIdent = FocusedDisplay;
            ExplorerZoomDisplayViewModel.ClearData();
            if (FocusedDisplay == null)
            {
                return;
            }

            if (ElectrodeData.TryGetValue(FocusedDisplay.HardwareID, out var channelData))
            {
                foreach (var chunk in channelData.OrderBy(c => c.Key))
                {
                    AppendSamples(ExplorerZoomDisplayViewModel.DataSeries, chunk.Key, chunk.Value, ElectrodeSampleRate);
                }
            }

            EvtZoomChannelChanged?.Invoke(FocusedDisplay);
        }
    }
}
