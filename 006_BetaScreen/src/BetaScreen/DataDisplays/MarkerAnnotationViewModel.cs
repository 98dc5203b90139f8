/*
 * View model behind one MarkerAnnotation. It copies a marker's index and time when constructed,
 * and turns the marker's title and note into a short label and an optional tooltip. It rebuilds
 * that text each time the marker raises EvtConfirmed. ViewType ties it to the MarkerAnnotation
 * view, and it keeps the marker so MarkerAnnotationsViewModel can reach it when unsubscribing.
 */
using System;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace BetaScreen.DataDisplays
{
    public class MarkerAnnotationViewModel : BaseAnnotationViewModel
    {
        private readonly int _index;
        public int Index => _index;

        private readonly double _timeInSec;
        public double TimeStamp => _timeInSec;

        private string _shortenedTitle;
        public string ShortenedTitle
        {
            get => _shortenedTitle;
            private set
            {
                _shortenedTitle = value;
                OnPropertyChanged(nameof(MarkerAnnotationViewModel.ShortenedTitle));
            }
        }

        private string m_ToolTip;
        public string ToolTip
        {
            get => m_ToolTip;
            private set
            {
                m_ToolTip = value;
                OnPropertyChanged(nameof(MarkerAnnotationViewModel.ToolTip));
                // IsToolTipVisible is computed from ToolTip, so its change is raised here as well;
                // otherwise a bound visibility would keep its old value.
                OnPropertyChanged(nameof(IsToolTipVisible));
            }
        }

        /// <summary>
        /// True only for a non-empty tooltip; a null tooltip makes the comparison false.
        /// </summary>
        public bool IsToolTipVisible => this.ToolTip?.Length > 0;

        public override Type ViewType => typeof(MarkerAnnotation);

        private readonly PropertyMarker m_Marker;
        public PropertyMarker Marker => this.m_Marker;

        public MarkerAnnotationViewModel(PropertyMarker marker)
        {
            _index = marker.Index;
            // Scaled by 1e-6 into seconds: a TimeStampDacq of 2,500,000 gives a TimeStamp of 2.5.
            _timeInSec = marker.TimeStampDacq * 1e-6;
            SetTitle(marker.Title, marker.Note);
            m_Marker = marker;
            marker.EvtConfirmed += OnMarkerEvtConfirmed;
        }

        private void SetTitle(string title, string info)
        {
            int maxTitleLength = 10;

            string shortenedTitle = string.Empty;

            // A title over 10 characters keeps its first 5 and gets "..." appended, so "Stimulus
            // onset" (14) becomes "Stimu...". A shorter non-empty title is used as it is, and a
            // null or empty title gives an empty string.
            if (title?.Length > maxTitleLength)
            {
                shortenedTitle = title.Substring(0, maxTitleLength - 5) + "...";
            }
            else if (title?.Length > 0)
            {
                shortenedTitle = title;
            }

            string tooltip = null;
            // A tooltip exists only when the label was cut or a note is present. It then holds the
            // full title, a CRLF and the note, or just whichever of the two is non-empty. "Start"
            // with no note gives a null tooltip, so IsToolTipVisible is false.
            if ((title?.Length > maxTitleLength) || (info?.Length > 0))
            {
                if (title?.Length > 0)
                {
                    tooltip = title;
                }

                if (info?.Length > 0)
                {
                    if (tooltip?.Length > 0)
                    {
                        tooltip += "\r\n";
                        tooltip += info;
                    }
                    else
                    {
                        tooltip = info;
                    }
                }
            }

            ShortenedTitle = shortenedTitle;
            ToolTip = tooltip;
        }

        private void OnMarkerEvtConfirmed(PropertyMarker marker)
        {
            // Rebuilds label and tooltip from the marker's current title and note; the private
            // setters raise the change notifications for the bound view.
            SetTitle(marker.Title, marker.Note); // just to test / display update on diagram
        }
    }
}
