using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.MeaConfigurations;
using BranelorDisplayControls.Common;

namespace BranelorDisplayControls.SpikeOfflineDisplay.CutoutDisplay
{
    /// <summary>
    /// View model of the cutout display: the last spike cutouts of each channel, on top of each other.
    /// </summary>
    public class SpikeCutoutDisplayViewModel : DataDisplayViewModel
    {
        /// <summary>
        /// Creates the view model.
        /// </summary>
        public SpikeCutoutDisplayViewModel()
        {
            SpikeCutoutOverviewDisplayViewModel = new OverviewDisplayViewModel();
            CutoutData = new Dictionary<int, List<DataSegment<int>>>();
        }

        /// <summary>
        /// Gets the overview display.
        /// </summary>
        public OverviewDisplayViewModel SpikeCutoutOverviewDisplayViewModel { get; private set; }

        /// <summary>
        /// Gets the index of the array shown.
        /// </summary>
        public int ArrayIndex { get; private set; }

        /// <summary>
        /// Gets the number of cutouts shown per channel at most.
        /// </summary>
        public int MaxNumberOfCutouts { get; private set; }

        /// <summary>
        /// Gets the cutouts shown by channel, oldest first.
        /// </summary>
        public Dictionary<int, List<DataSegment<int>>> CutoutData { get; private set; }

        /// <summary>
        /// Arranges the channel plots as the electrodes of an array and removes the cutouts shown.
        /// </summary>
        /// <param name="displayLayout">the display layout of the array</param>
        /// <param name="arrayIndex">index of the array</param>
        /// <param name="maxNumberOfCutouts">number of cutouts shown per channel at most</param>
        public void SetLayout(DisplayElectrodeArrayLayout displayLayout, int arrayIndex, int maxNumberOfCutouts)
        {
            ArrayIndex = arrayIndex;
            MaxNumberOfCutouts = maxNumberOfCutouts;
            SpikeCutoutOverviewDisplayViewModel.SetLayout(displayLayout);
            ClearAllData();
        }

        /// <summary>
        /// Adds cutouts; the oldest of a channel go beyond the maximum number.
        /// </summary>
        /// <param name="cutoutData">the cutouts by channel</param>
        public void AddCutoutData(Dictionary<int, List<DataSegment<int>>> cutoutData)
        {
            foreach (var channel in cutoutData)
            {
                if (!CutoutData.TryGetValue(channel.Key, out var cutouts))
                {
                    cutouts = new List<DataSegment<int>>();
                    CutoutData[channel.Key] = cutouts;
                }

                cutouts.AddRange(channel.Value);
                if (MaxNumberOfCutouts > 0 && cutouts.Count > MaxNumberOfCutouts)
                {
                    cutouts.RemoveRange(0, cutouts.Count - MaxNumberOfCutouts);
                }
            }

            OnChanged(nameof(CutoutData));
        }

        /// <summary>
        /// Removes the cutouts of all channels.
        /// </summary>
        public void ClearAllData()
        {
            CutoutData.Clear();
            OnChanged(nameof(CutoutData));
        }
    }
}
