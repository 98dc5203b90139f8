using System;
using System.Collections.Generic;
using System.Windows;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;

namespace WelraTra.Plots.Axes
{
    /// <summary>
    /// An axis of double values: the X axis in seconds or a Y axis in the unit of the channel data.
    /// Ticks are placed at multiples of a 1-2-5 spacing that fits the visible range.
    /// </summary>
    public class NumericalAxis : AxisBase
    {
        public static readonly DependencyProperty ScientificNumericalNotationProperty =
            DependencyProperty.Register("ScientificNumericalNotation", typeof(ScientificNumericalNotation), typeof(NumericalAxis),
                new PropertyMetadata(ScientificNumericalNotation.None, InvalidateParent));

        /// <summary>
        /// The notation of the tick labels.
        /// </summary>
        public ScientificNumericalNotation ScientificNumericalNotation
        {
            get { return (ScientificNumericalNotation)GetValue(ScientificNumericalNotationProperty); }
            set { SetValue(ScientificNumericalNotationProperty, value); }
        }

        /// <summary>
        /// The range of the resampled points drawn in this pass by the series on this axis.
        /// </summary>
        public override IRange CalculateYRange(RenderPassContext renderPassContext)
        {
            DoubleRange yRange = null;
            for (int i = 0; i < renderPassContext.RenderableChannelSeries.Length; ++i)
            {
                var pointSeries = renderPassContext.ChannelPointSeries[i];
                if (pointSeries == null || renderPassContext.RenderableChannelSeries[i].YAxisId != ID)
                {
                    continue;
                }
                var seriesRange = pointSeries.GetYRange();
                if (!seriesRange.IsDefined)
                {
                    continue;
                }
                yRange = yRange == null
                    ? seriesRange
                    : new DoubleRange(Math.Min(yRange.LowerBound, seriesRange.LowerBound), Math.Max(yRange.UpperBound, seriesRange.UpperBound));
            }
            return yRange ?? VisibleRange;
        }

        /// <summary>
        /// The X range of the channel series set in seconds (the series count in µs ticks).
        /// </summary>
        public override IRange CalculateXRange()
        {
            var xRange = ChannelSet.XRange;
            return new DoubleRange(xRange.LowerBound.ToDouble() / 1e6, xRange.UpperBound.ToDouble() / 1e6);
        }

        public override IRange GetMaximumRange()
        {
            if (IsXAxis)
            {
                return CalculateXRange();
            }
            var yRange = ChannelSet.YRange;
            return yRange == null ? null : yRange.AsDoubleRange();
        }

        /// <summary>
        /// With AutoTicks: a major spacing of 1, 2 or 5 times a power of ten that gives at most
        /// <see cref="AxisBase.GetMaxAutoTicks"/> ticks, <see cref="AxisBase.MinorsPerMajor"/> minor ticks per major.
        /// </summary>
        protected override void CalculateDelta()
        {
            CheckValidTickProperties();
            if (!AutoTicks)
            {
                return;
            }
            var delta = GetNiceDelta(VisibleRange.Difference.ToDouble(), GetMaxAutoTicks(), MinorsPerMajor);
            MajorDelta = delta.MajorDelta;
            MinorDelta = delta.MinorDelta;
        }

        internal static DoubleAxisDelta GetNiceDelta(double range, uint maxTicks, int minorsPerMajor)
        {
            var rough = range / maxTicks;
            var magnitude = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            var fraction = rough / magnitude;
            var nice = fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10;
            var major = nice * magnitude;
            return new DoubleAxisDelta(major / Math.Max(1, minorsPerMajor), major);
        }

        public override bool IsOfValidType(IRange range)
        {
            return range is DoubleRange;
        }

        protected override TickMarkCoordinates CalculateTicks()
        {
            var lower = VisibleRange.LowerBound.ToDouble();
            var upper = VisibleRange.UpperBound.ToDouble();
            var majorDelta = MajorDelta.ToDouble();
            var minorDelta = MinorDelta.ToDouble();

            var majorTicks = GetMultiples(lower, upper, majorDelta);
            var minorTicks = GetMultiples(lower, upper, minorDelta);
            minorTicks.RemoveAll(minor => majorTicks.Exists(major => Math.Abs(major - minor) < minorDelta / 2));
            return GetTickCoordinates(minorTicks.ToArray(), majorTicks.ToArray());
        }

        private static List<double> GetMultiples(double lower, double upper, double delta)
        {
            var ticks = new List<double>();
            if (delta <= 0 || !delta.IsDefined())
            {
                return ticks;
            }
            for (var n = Math.Ceiling(lower / delta); n * delta <= upper; ++n)
            {
                ticks.Add(n * delta);
            }
            return ticks;
        }
    }
}
