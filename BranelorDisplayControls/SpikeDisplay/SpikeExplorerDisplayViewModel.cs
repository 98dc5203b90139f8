using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;
using BranelorDisplayControls.ExplorerDisplay;

namespace BranelorDisplayControls.SpikeDisplay
{
    /// <summary>
    /// View model of the display of the spike explorer: spike cutouts and time stamps of the time window, and the
    /// spike count histograms of the whole recording in the range display.
    /// </summary>
    public class SpikeExplorerDisplayViewModel : AnalyzerOverviewZoomDisplayViewModel
    {
        /// <summary>
        /// Creates the view model with the settings of the explorer.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public SpikeExplorerDisplayViewModel(SpikeExplorerDisplaySettings settings)
            : this(new ZoomDisplayViewModel(), settings)
        {
        }

        private SpikeExplorerDisplayViewModel(ZoomDisplayViewModel zoomDisplayViewModel, SpikeExplorerDisplaySettings settings)
            : base(zoomDisplayViewModel)
        {
            Settings = settings;
            SpikeTsZoomDisplayViewModel = zoomDisplayViewModel;
            SpikeOverviewDisplayViewModel = new OverviewDisplayViewModel();
            CutoutData = new Dictionary<int, List<DataSegment<int>>>();
            TimestampData = new Dictionary<int, TimeStamp[]>();
            TimestampPreview = new Dictionary<int, TimeStamp[]>();
        }

        /// <summary>
        /// Gets the settings of the display.
        /// </summary>
        public SpikeExplorerDisplaySettings Settings { get; private set; }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel SpikeOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display of the time stamps.
        /// </summary>
        public ZoomDisplayViewModel SpikeTsZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the range display.
        /// </summary>
        public ExplorerRangeDisplayViewModel SpikeRangeDisplayViewModel
        {
            get { return rangeDisplayViewModel; }
        }

        /// <summary>
        /// Gets the index of the array shown.
        /// </summary>
        public int ArrayIndex { get; private set; }

        /// <summary>
        /// Gets the spike cutouts of the time window by channel.
        /// </summary>
        public Dictionary<int, List<DataSegment<int>>> CutoutData { get; private set; }

        /// <summary>
        /// Gets the spike time stamps of the time window by channel.
        /// </summary>
        public Dictionary<int, TimeStamp[]> TimestampData { get; private set; }

        /// <summary>
        /// Gets the spike count histograms of the whole recording by channel.
        /// </summary>
        public Dictionary<int, TimeStamp[]> TimestampPreview { get; private set; }

        /// <summary>
        /// Gets the end of the time axis of the histograms.
        /// </summary>
        public double TimestampPreviewXMaximum { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array.
        /// </summary>
        /// <param name="displayLayout">the display layout of the array</param>
        /// <param name="arrayIndex">index of the array</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex)
        {
            ArrayIndex = arrayIndex;
            SpikeOverviewDisplayViewModel.SetLayout(displayLayout);
        }

        /// <summary>
        /// Shows the spike cutouts of the time window.
        /// </summary>
        /// <param name="cutoutData">the cutouts by channel</param>
        /// <param name="keepCachedData">true to add them to the cutouts shown, false to replace those</param>
        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> cutoutData, bool keepCachedData)
        {
            if (!keepCachedData)
            {
                CutoutData.Clear();
            }

            foreach (var channel in cutoutData)
            {
                if (!CutoutData.TryGetValue(channel.Key, out var segments))
                {
                    segments = new List<DataSegment<int>>();
                    CutoutData[channel.Key] = segments;
                }

                segments.AddRange(channel.Value);
            }

            OnChanged(nameof(CutoutData));
        }

        /// <summary>
        /// Shows the spike time stamps of the time window.
        /// </summary>
        /// <param name="timestampData">the time stamps by channel</param>
        public void AddTimestampData(Dictionary<int, TimeStamp[]> timestampData)
        {
            foreach (var channel in timestampData)
            {
                TimestampData[channel.Key] = channel.Value;
            }

            OnChanged(nameof(TimestampData));
        }

        /// <summary>
        /// Shows the spike count histograms of the whole recording in the range display.
        /// </summary>
        /// <param name="histograms">the histograms by channel</param>
        /// <param name="xValMax">end of the time axis of the histograms</param>
        public void AddSpikeTimestampPreview(IReadOnlyDictionary<int, TimeStamp[]> histograms, double xValMax)
        {
            foreach (var channel in histograms)
            {
                TimestampPreview[channel.Key] = channel.Value;
            }

            TimestampPreviewXMaximum = xValMax;
            SpikeRangeDisplayViewModel.Empty = TimestampPreview.Count == 0;
            OnChanged(nameof(TimestampPreview));
        }

        /// <summary>
        /// Removes the spike count histograms.
        /// </summary>
        public void ClearPreviewData()
        {
            TimestampPreview.Clear();
            SpikeRangeDisplayViewModel.Empty = true;
            OnChanged(nameof(TimestampPreview));
        }

        /// <summary>
        /// Removes the cutouts and time stamps of all channels.
        /// </summary>
        public void ClearAllData()
        {
            CutoutData.Clear();
            TimestampData.Clear();
            OnChanged(nameof(CutoutData));
            OnChanged(nameof(TimestampData));
        }

        /// <summary>
        /// Removes the cutouts and time stamps of one channel.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        public void ClearAllData(int hardwareID)
        {
            CutoutData.Remove(hardwareID);
            TimestampData.Remove(hardwareID);
            OnChanged(nameof(CutoutData));
            OnChanged(nameof(TimestampData));
        }
    }
}
