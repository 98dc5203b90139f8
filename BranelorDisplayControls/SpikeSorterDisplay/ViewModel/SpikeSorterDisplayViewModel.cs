using System.Collections.Generic;
using Branelor.DataStream;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeSorterDisplay.ViewModel
{
    /// <summary>
    /// View model of the display of the spike sorter: per channel the sorted spike cutouts and their points in
    /// the feature space of the last overlay duration, and the spikes of each unit.
    /// </summary>
    public class SpikeSorterDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// Creates the view model with its settings.
        /// </summary>
        /// <param name="settings">the display settings</param>
        public SpikeSorterDisplayViewModel(SpikeSorterDisplaySettings settings)
        {
            SpikeSorterDisplaySettings = settings;
            OverlayDuration = settings.TimeRangeInterval.ActualValueInMicroSeconds;
            SpikeSorterOverviewDisplayViewModel = new SpikeSorterOverviewDisplayViewModel();
            SpikeSorterZoomDisplayViewModel = new SpikeSorterZoomDisplayViewModel();
            SpikeSorterClusterOverviewDisplayViewModel = new SpikeSorterOverviewDisplayViewModel();
            SpikeSorterClusterZoomDisplayViewModel = new ZoomDisplayViewModel();
            SpikeSorterUnitsDisplayViewModel = new SpikeSorterOverviewDisplayViewModel();
            SegmentData = new Dictionary<int, List<DataSegment<int>>>();
            ClusterData = new Dictionary<int, List<ClusterData>>();
        }

        /// <summary>
        /// Gets or sets the settings of the display.
        /// </summary>
        public SpikeSorterDisplaySettings SpikeSorterDisplaySettings { get; set; }

        /// <summary>
        /// Gets or sets the time over which the spikes are shown on top of each other, in µs; 0 keeps all.
        /// </summary>
        public long OverlayDuration { get; set; }

        /// <summary>
        /// Gets the overview of the cutouts.
        /// </summary>
        public SpikeSorterOverviewDisplayViewModel SpikeSorterOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display of the cutouts.
        /// </summary>
        public SpikeSorterZoomDisplayViewModel SpikeSorterZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the overview of the clusters.
        /// </summary>
        public SpikeSorterOverviewDisplayViewModel SpikeSorterClusterOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the zoom display of the clusters.
        /// </summary>
        public ZoomDisplayViewModel SpikeSorterClusterZoomDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the display of the spikes of each unit.
        /// </summary>
        public SpikeSorterOverviewDisplayViewModel SpikeSorterUnitsDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the sorted cutouts shown by channel; the tag of a cutout is its unit.
        /// </summary>
        public Dictionary<int, List<DataSegment<int>>> SegmentData { get; private set; }

        /// <summary>
        /// Gets the points of the sorted spikes shown by channel.
        /// </summary>
        public Dictionary<int, List<ClusterData>> ClusterData { get; private set; }

        /// <summary>
        /// Adds the sorted cutouts of a channel; cutouts older than the overlay duration before the end go.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="segments">the sorted cutouts</param>
        /// <param name="to">end of the data in µs</param>
        public void AddSegmentData(int hardwareID, List<DataSegment<int>> segments, long to)
        {
            var shown = ListOf(SegmentData, hardwareID);
            shown.AddRange(segments);
            if (OverlayDuration > 0)
            {
                shown.RemoveAll(segment => segment.TimeStamp < to - OverlayDuration);
            }

            OnChanged(nameof(SegmentData));
        }

        /// <summary>
        /// Adds the points of the sorted spikes of a channel; points older than the overlay duration before the end go.
        /// </summary>
        /// <param name="hardwareID">hardware ID of the channel</param>
        /// <param name="clusterData">the points</param>
        /// <param name="to">end of the data in µs</param>
        public void AddClusterData(int hardwareID, List<ClusterData> clusterData, long to)
        {
            var shown = ListOf(ClusterData, hardwareID);
            shown.AddRange(clusterData);
            if (OverlayDuration > 0)
            {
                shown.RemoveAll(point => point.TimeStamp.Timestamp < to - OverlayDuration);
            }

            OnChanged(nameof(ClusterData));
        }

        /// <summary>
        /// Removes the cutouts and points of all channels.
        /// </summary>
        public void ClearAllData()
        {
            SegmentData.Clear();
            ClusterData.Clear();
            SpikeSorterZoomDisplayViewModel.ClearData();
            SpikeSorterClusterZoomDisplayViewModel.ClearData();
            OnChanged(nameof(SegmentData));
            OnChanged(nameof(ClusterData));
        }

        private static List<T> ListOf<T>(Dictionary<int, List<T>> data, int hardwareID)
        {
            if (!data.TryGetValue(hardwareID, out var list))
            {
                list = new List<T>();
                data[hardwareID] = list;
            }

            return list;
        }
    }
}
