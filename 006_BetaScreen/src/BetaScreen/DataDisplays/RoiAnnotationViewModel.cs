/*
 * View model behind one RoiAnnotation. It holds the region's start and end in seconds and raises a
 * change notification for each. It also holds a GUID created in the constructor, which
 * RoiAnnotationsViewModel uses to find and remove it.
 */
using System;
using SciChart.Charting.Model.ChartSeries;

namespace BetaScreen.DataDisplays
{
    public class RoiAnnotationViewModel : BaseAnnotationViewModel
    {
        private double from;
        private double to;

        private readonly Guid guid;
        public Guid GUID => this.guid;

        #region access to data points

        public double From
        {
            /// <summary>
            /// Starting time of RoI in seconds
            /// </summary>
            get => this.from;
            set
            {
                // An exact zero, or NaN, which fails both comparisons, is stored as 1e-6; any
                // other value, negatives included, is kept.
                from = (value < 0 || value > 0) ? (value) : (1e-6);
                OnPropertyChanged(nameof(RoiAnnotationViewModel.From));
            }
        }

        public double To
        {
            /// <summary>
            /// Ending time of RoI in seconds
            /// </summary>
            get => this.to;
            set
            {
                to = value;
                OnPropertyChanged(nameof(RoiAnnotationViewModel.To));
            }
        }

        #endregion

        #region constructors

        public RoiAnnotationViewModel(long from, long to)
        {
            guid = Guid.NewGuid();
            // Inputs are scaled by 1e-6: from 0 and to 3,000,000 give From 1e-6 and To 3.0.
            From = from * 1e-6;
            To = to * 1e-6;
        }

        #endregion

        public override Type ViewType => typeof(RoiAnnotation);

    }
}
