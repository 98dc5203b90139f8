/*
 * Keeps the chart's collection of region annotations. AddRoi wraps a start and end pair in a
 * RoiAnnotation whose view model gets a new GUID. RemoveRoi deletes annotations by that GUID, and
 * Clear empties the whole collection. IsHidden is a bindable flag stored here and not read by this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BetaScreen.Analysis;
using SciChart.Charting.Visuals.Annotations;
using WpfTools.MVVM;
using SciChart.Core;
using SciChart.Core.Extensions;

namespace BetaScreen.DataDisplays
{
	public class RoiAnnotationsViewModel : ViewModelBase
    {
        private readonly AnnotationCollection m_RoiAnnotations;
        public AnnotationCollection RoiAnnotations => m_RoiAnnotations;

        private bool _isHidden;
        public bool IsHidden
        {
            get => _isHidden;
            set
            {
                _isHidden = value;
                OnChanged(nameof(RoiAnnotationsViewModel.IsHidden));
            }
        }

        #region constructors

        public RoiAnnotationsViewModel ()
        {
            m_RoiAnnotations = new AnnotationCollection();

            IsHidden = false;
        }

        #endregion

        #region methods

        /// <summary>
        /// from and to are passed on unchanged; the view model scales them by 1e-6 into seconds,
        /// and a zero start becomes 1e-6.
        /// </summary>
        public void AddRoi (long from, long to)
        {
            var annotation = new RoiAnnotation
            {
                DataContext = new RoiAnnotationViewModel(from, to)
            };

            RoiAnnotations.Add(annotation);
        }

        public void RemoveRoi(Guid guid)
        {
            // Removes every annotation whose view model has the given GUID; an unknown GUID
            // removes nothing.
            RoiAnnotations.RemoveWhere(annotation =>
                annotation.DataContext is RoiAnnotationViewModel roiVm && roiVm.GUID == guid);
        }

        public void Clear ()
        {
            RoiAnnotations.Clear();
        }

        public Interval[] GetRoisMergedAndSorted ()
        {
            var roiList = new List<Interval>();

            return roiList.ToArray();
        }

        #endregion
    }
}
