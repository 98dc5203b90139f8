/*
 * Keeps the chart's collection of marker annotations. SetMarker wraps each marker in a
 * MarkerAnnotation with its own view model and listens for the marker's EvtCancelled. When a
 * marker is cancelled, its annotations are removed by index and the handler is detached. Clear
 * detaches the handler from every listed marker before emptying the collection. IsHidden is a
 * bindable flag that this class only stores.
 */
using System;
using System.Linq;
using SciChart.Charting.Visuals.Annotations;
using WpfTools.MVVM;
using SciChart.Core;
using SciChart.Core.Extensions;
using SciChart.Charting.Model.ChartSeries;

namespace BetaScreen.DataDisplays
{
	public class MarkerAnnotationsViewModel : ViewModelBase
    {
        private readonly AnnotationCollection m_MarkerAnnotations;
        public AnnotationCollection MarkerAnnotations => m_MarkerAnnotations;

        private bool _isHidden;
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                OnChanged(nameof(MarkerAnnotationsViewModel.IsHidden));
            }
        }

        #region constructors

        public MarkerAnnotationsViewModel ()
        {
            m_MarkerAnnotations = new AnnotationCollection();

            IsHidden = false;
        }

        #endregion

        #region methods

        public void SetMarker (PropertyMarker marker)
        {
            marker.EvtCancelled += RemoveMarkerAnnotationCallback;

            var annotation = new MarkerAnnotation
            {
                DataContext = new MarkerAnnotationViewModel(marker)
            };

            MarkerAnnotations.Add(annotation);
        }

        private void RemoveMarkerAnnotationCallback(PropertyMarker marker)
        {
            // Matches by Index rather than by marker instance, so every annotation whose view
            // model carries the cancelled marker's index is removed.
            MarkerAnnotations.RemoveWhere(annotation =>
                annotation.DataContext is MarkerAnnotationViewModel mvVm && mvVm.Index == marker.Index);

            marker.EvtCancelled -= RemoveMarkerAnnotationCallback;
        }

        public void Clear ()
        {
            // Handlers are detached before clearing, so a marker cancelled after Clear no longer
            // calls back into this view model.
            foreach (var annotation in MarkerAnnotations)
            {
                if (annotation.DataContext is MarkerAnnotationViewModel markerVm)
                {
                    markerVm.Marker.EvtCancelled -= RemoveMarkerAnnotationCallback;
                }
            }

            MarkerAnnotations.Clear();
        }
    }
    #endregion
}
