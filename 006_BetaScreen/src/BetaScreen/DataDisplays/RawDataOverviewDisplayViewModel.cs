/*
 * Represents one electrode channel as a tile in a grid of raw-data displays, placed at the grid
 * row and column of the electrode that the layout returns for the hardware channel ID. The
 * position, span and selection properties raise a change notification whenever they are set. Every
 * instance turns on the base class's down-sampling flag. A click is passed on through
 * NotifyElectrodeDisplayClicked as an event carrying the channel ID and label. Experiment markers
 * and regions of interest are handed to the annotation objects inherited from the base class.
 */
using Branelor.MeaConfigurations;
using System;
using System.Collections.Generic;

namespace BetaScreen.DataDisplays
{
    public class RawDataOverviewDisplayViewModel : RawDataDisplayViewModelBase
    {
        public event Action<DisplayClickedEventArgs> EvtElectrodeDisplayClicked;

        bool isSelected;
        /// <summary>
        /// Each set raises the notification even when the value is unchanged, and the grid
        /// properties below follow the same pattern.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                OnChanged(nameof(IsSelected));
            }
        }

        int columnIndexSingleDisplay;
        public int ColumnIndexSingleDisplay
        {
            get => columnIndexSingleDisplay;
            set
            {
                columnIndexSingleDisplay = value;
                OnChanged(nameof(ColumnIndexSingleDisplay));
            }
        }

        int rowIndexSingleDisplay;
        public int RowIndexSingleDisplay
        {
            get => rowIndexSingleDisplay;
            set
            {
                rowIndexSingleDisplay = value;
                OnChanged(nameof(RowIndexSingleDisplay));
            }
        }

        int columnSpanSingleDisplay;
        public int ColumnSpanSingleDisplay
        {
            get => columnSpanSingleDisplay;
            set
            {
                columnSpanSingleDisplay = value;
                OnChanged(nameof(ColumnSpanSingleDisplay));
            }
        }

        int rowSpanSingleDisplay;
        public int RowSpanSingleDisplay
        {
            get => rowSpanSingleDisplay;
            set
            {
                rowSpanSingleDisplay = value;
                OnChanged(nameof(RowSpanSingleDisplay));
            }
        }

        /// <summary>
        /// Chains with a null layout and channel -1, so no electrode is looked up and the tile sits
        /// at row 0, column 0.
        /// </summary>
        public RawDataOverviewDisplayViewModel()
            : this(null, -1)
        {
        }

        public RawDataOverviewDisplayViewModel(MeaLayout meaLayout, int hardwareChannelID, bool isOfflineInstrument = false)
            : base(meaLayout, hardwareChannelID, isOfflineInstrument)
        {
            this.doDownSampling = true;
            // With no layout the null-conditional call yields null, so both that case and an
            // unknown hardware ID fall to the else branch.
            MeaElectrode electrode = meaLayout?.GetElectrodeFromHardwareID(hardwareChannelID);
            if (electrode != null)
            {
                this.RowIndexSingleDisplay = electrode.GridRow;
                this.ColumnIndexSingleDisplay = electrode.GridColumn;
            }
            else
            {
                this.RowIndexSingleDisplay = 0;
                this.ColumnIndexSingleDisplay = 0;
            }

            // Each tile covers exactly one grid cell.
            this.ColumnSpanSingleDisplay = 1;
            this.RowSpanSingleDisplay = 1;
        }

        public void NotifyElectrodeDisplayClicked()
        {
            // Does nothing when no handler is attached.
            EvtElectrodeDisplayClicked?.Invoke(new DisplayClickedEventArgs(this.HwChannelID, this.Label));
        }

        public void AddExperimentMarker(PropertyMarker marker)
        {
            MarkerAnnotations.SetMarker(marker);
        }

        public void AddRoi(long from, long to)
        {
            RoiAnnotations.AddRoi(from, to);
        }

        /// <summary>
        /// Replaces rather than appends: existing regions are cleared first, then each interval is
        /// added in list order; a null list throws at the foreach after the clear.
        /// </summary>
        public void SetROIs(List<Analysis.Interval> rois)
        {
            RoiAnnotations.Clear();
            foreach (var roi in rois)
            {
                AddRoi(roi.From, roi.To);
            }
        }
 
        /// <summary>
        /// The properties are set only in the constructor.
        /// </summary>
        public class DisplayClickedEventArgs : EventArgs
        {
            public int HwChannelID { get; private set; }
            public string Label { get; private set; }

            public DisplayClickedEventArgs(int hwChannelID, string label)
            {
                HwChannelID = hwChannelID;
                Label = label;
            }
        }

    }
}
