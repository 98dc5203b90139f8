using System.Collections.Generic;
using BranelorDisplayControls.Common;
using WpfTools.MVVM;

namespace BranelorDisplayControls.ExplorerDisplay
{
    /// <summary>
    /// View model of the range display of an explorer: the whole recording of one channel, resampled, with the
    /// annotation that marks the time window shown.
    /// </summary>
    public class ExplorerRangeDisplayViewModel : ViewModelBase
    {
        private double leftAnnotationPos;
        private bool empty = true;

        /// <summary>
        /// Creates the view model.
        /// </summary>
        public ExplorerRangeDisplayViewModel()
        {
            Data = new List<ResampleMinMaxPoint<int>[]>();
        }

        /// <summary>
        /// Gets the resampled data shown.
        /// </summary>
        public List<ResampleMinMaxPoint<int>[]> Data { get; private set; }

        /// <summary>
        /// Gets the begin of the recording in s.
        /// </summary>
        public double XAxisTotalMinimum { get; private set; }

        /// <summary>
        /// Gets the end of the recording in s.
        /// </summary>
        public double XAxisTotalMaximum { get; private set; }

        /// <summary>
        /// Gets or sets the begin of the time window shown, in s.
        /// </summary>
        public double LeftAnnotationPos
        {
            get { return leftAnnotationPos; }
            set
            {
                leftAnnotationPos = value;
                OnChanged(nameof(LeftAnnotationPos));
            }
        }

        /// <summary>
        /// Gets or sets whether the display has nothing to show.
        /// </summary>
        public bool Empty
        {
            get { return empty; }
            set
            {
                empty = value;
                OnChanged(nameof(Empty));
            }
        }

        /// <summary>
        /// Sets the time range of the recording.
        /// </summary>
        /// <param name="minimum">begin in s</param>
        /// <param name="maximum">end in s</param>
        public void SetXAxisTotalRange(double minimum, double maximum)
        {
            XAxisTotalMinimum = minimum;
            XAxisTotalMaximum = maximum;
            OnChanged(nameof(XAxisTotalMinimum));
            OnChanged(nameof(XAxisTotalMaximum));
        }

        /// <summary>
        /// Adds resampled data; each call hands the whole data resampled so far.
        /// </summary>
        /// <param name="data">the resampled data</param>
        public void SetData(List<ResampleMinMaxPoint<int>[]> data)
        {
            Data = data;
            Empty = data.Count == 0;
            OnChanged(nameof(Data));
        }

        /// <summary>
        /// Removes the data shown.
        /// </summary>
        public void ClearData()
        {
            SetData(new List<ResampleMinMaxPoint<int>[]>());
        }
    }
}
