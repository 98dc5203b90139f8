/*
 * Holds the suspend and resume handling, template wiring, tick and label drawing and property
 * change handlers for the axis base class. Invalidate does nothing while updates are suspended.
 * Otherwise it prepares the label formatter, asks the derived axis for ticks and, when the axis is
 * visible and has its canvas, passes them to OnDrawAxis. OnDrawAxis draws each pass into a new
 * tagged child canvas, shows it, collapses the previous one and removes that one on the following
 * pass. Property changes mostly end in InvalidateParent, which asks the associated plot to redraw
 * unless the plot is missing or suspended.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using WelraTra.Helper;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Utilities;
using System.Windows.Media;
using System.ComponentModel;

namespace WelraTra.Plots.Axes
{
	public partial class AxisBase
	{
		/// <summary>
		/// Tag that marks the tick canvases OnDrawAxis creates, so that its searches pass over any
		/// other children of the axis canvas.
		/// </summary>
		const string TickCanvas = "TickCanvas";

		/// <summary>
		/// Gets a value indicating whether updates of this axis are currently suspended.
		/// </summary>
		public bool IsSuspended
		{
			// The flag is kept by UpdateSuspender for this object, so any active suspension blocks
			// Invalidate and OnArrangeAxis.
			get { return UpdateSuspender.GetIsSuspended(this); }
		}

		/// <summary>
		/// Blocks recalculation by storing a value which is true when SuspendUpdates
		/// is called and false when ResumeUpdates is called.
		/// </summary>
		public IUpdateSuspender SuspendUpdates()
		{
			return new UpdateSuspender(this);
		}

		/// <summary>
		/// Part of the suspend / resume mechanism
		/// </summary>
		/// <param name="suspender">The suspender object to complete</param>
		public void ResumeUpdates(IUpdateSuspender suspender)
		{
			// Redraws only when the suspension asked for it; suspensions that clear
			// ResumeTargetOnDispose end without a redraw.
			if (suspender.ResumeTargetOnDispose)
				Invalidate();
		}

		public void DecrementSuspend()
		{
		}

		public void Invalidate()
		{
			if (IsSuspended)
				return;

			// The nested suspension makes Invalidate calls triggered by the formatter or tick
			// calculation return early, so they do not draw twice.
			using (var suspender = SuspendUpdates())
			{
				suspender.ResumeTargetOnDispose = false;
				// The formatter is optional here, but DrawTickLabels calls FormatLabel without a
				// null check, so drawing labels needs a formatter.
				if (LabelFormatter != null)
					LabelFormatter.OnBeginAxisDraw();

				var tickMarkCoords = CalculateTicks();
				if (Visibility == Visibility.Visible && IsAxisCanvasDefined())
					OnDrawAxis(tickMarkCoords);
			}
		}

		/// <summary>
		/// Converts minor and major tick arrays into a TickMarkCoordinates struct.
		/// </summary>
		/// <param name="minorTicks"></param>
		/// <param name="majorTicks"></param>
		/// <returns></returns>
		protected TickMarkCoordinates GetTickCoordinates(double[] minorTicks, double[] majorTicks)
		{
			// The output arrays match the input lengths. Without a converter they stay all zero,
			// and IsInBounds rejects zero, so no tick is drawn.
			int[] minorCoords = new int[minorTicks.Length];
			int[] majorCoords = new int[majorTicks.Length];
			var converter = GetCurrentCoordinateConverter();
			if (converter != null)
			{
				for (int i = 0; i < minorTicks.Length; ++i)
				{
					// The cast truncates toward zero; for example, 12.7 becomes pixel 12.
					int coord = (int)converter.GetCoordinate(minorTicks[i]);
					minorCoords[i] = (int)coord;
				}

				for (int i = 0; i < majorTicks.Length; ++i)
				{
					int coord = (int)converter.GetCoordinate(majorTicks[i]);
					majorCoords[i] = (int)coord;
				}
			}
			return new TickMarkCoordinates(minorTicks, majorTicks, minorCoords, majorCoords);
		}

		int last = -1;


		/// <summary>
		/// Gets the maximum number of automatically generated ticks that fit on the axis.
		/// </summary>
		/// <returns></returns>
		protected virtual uint GetMaxAutoTicks()
		{
			// Caps MaxAutoTicks by how many labels fit. For example, a vertical axis 300 high with
			// 13-pixel labels fits 300/15 = 20, so the result is min(10, 20) = 10; a horizontal
			// axis 200 wide with 48-pixel labels gives 4.
			int maxAutoTicks = MaxAutoTicks;
			if (Visibility == Visibility.Visible)
			{
				var axisOrientation = Orientation;

				switch (axisOrientation)
				{
					case Orientation.Vertical:
						maxAutoTicks = Math.Min(MaxAutoTicks, (int)(ActualHeight / (LastLabelSize.Height + 2)));
						break;
					default:
						maxAutoTicks = Math.Min(MaxAutoTicks, (int)(ActualWidth / (LastLabelSize.Width + 2)));
						break;
				}
			}

			// At least one tick is always allowed, even on an axis too short for any label.
			maxAutoTicks = Math.Max(1, maxAutoTicks);
			if (maxAutoTicks != last)
			{
				last = maxAutoTicks;
			}

			return (uint)maxAutoTicks;
		}

		#region Overrides and tempmlate implementation

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Both template parts are required; GetTemplateChild<T> throws when either is missing
			// or of the wrong type.
			axisContainer = GetTemplateChild<StackPanel>("PART_AxisContainer");
			axisCanvas = GetTemplateChild<Canvas>("PART_AxisCanvas");

			ReodrderAxisContainer();
		}

		private T GetTemplateChild<T>(string pName) where T : class
		{
			var result = GetTemplateChild(pName) as T;
			if (result == null)
				throw new InvalidOperationException(string.Format("Unable to Apply the Control Template. {0} is missing or of the wrong type", pName));

			return result;
		}

		/// <summary>
		/// Returns axis calculation parameters calculated from the axis properties and the parent data object.
		/// </summary>
		/// <returns></returns>
		public virtual AxisParams GetAxisParams()
		{
			// VisibleRange and AssociatedPlot must be set. Width is the render plot's width (X
			// axis) or height (Y axis), or 0 when the plot has no render plot.
			return new AxisParams()
			{
				VisibleLowerBound = VisibleRange.LowerBound.ToDouble(),
				VisibleUpperBound = VisibleRange.UpperBound.ToDouble(),
				AxisOrientation = Orientation == Orientation.Horizontal ? AxisOrientation.XDirection : AxisOrientation.YDirection,
				TurnCoordinates = TurnCoordinates,
				Width = AssociatedPlot.RenderPlot != null ? (Orientation == Orientation.Horizontal ? AssociatedPlot.RenderPlot.ActualWidth : AssociatedPlot.RenderPlot.ActualHeight) : 0
			};
		}

		#endregion

		#region Drawing Axis

		private void ReodrderAxisContainer()
		{
			// Takes the container's first two children. For Left alignment the second child is
			// placed before the first; for any other alignment the first comes first.
			UIElement axisCanvas = axisContainer.Children[0];
			UIElement axisText = axisContainer.Children[1];

			switch (HorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					axisContainer.Children.Clear();
					axisContainer.Children.Add(axisText);
					axisContainer.Children.Add(axisCanvas);
					break;
				default:
					axisContainer.Children.Clear();
					axisContainer.Children.Add(axisCanvas);
					axisContainer.Children.Add(axisText);
					break;
			}
		}

		protected virtual void OnDrawAxis(TickMarkCoordinates tickMarkCoords)
		{
			// Removes the canvas left collapsed by the previous draw before building a new one.
			var collapsedCanvas = axisCanvas.Children.FirstOrDefault(d =>
				{
					var canvas = d as Canvas;
					return canvas != null && canvas.Tag as string == TickCanvas && d.Visibility == Visibility.Collapsed;
				});
			GridExensions.RemoveChild(axisCanvas, collapsedCanvas);

			// The new canvas is filled while collapsed, added, and only then shown.
			var newCanvas = new Canvas
			{
				Width = axisCanvas.Width,
				Height = axisCanvas.Height,
				Tag = TickCanvas,
				Visibility = Visibility.Collapsed
			};

			DrawTicks(newCanvas, new Size(ActualWidth, ActualHeight), tickMarkCoords);
			axisCanvas.Children.Add(newCanvas);
			newCanvas.Visibility = Visibility.Visible;

			// The previous tick canvas is collapsed rather than removed; the next draw removes it.
			var oldCanvas = axisCanvas.Children.FirstOrDefault(d =>
				{
					var canvas = d as Canvas;
					return canvas != null && canvas.Tag as string == TickCanvas && d != newCanvas;
				});
			if (oldCanvas != null)
				oldCanvas.Visibility = Visibility.Collapsed;
		}

		protected virtual void DrawTicks(Canvas canvas, Size panelSize, TickMarkCoordinates tickMarkCoords)
		{
			switch (Orientation)
			{
				case Orientation.Horizontal:
					// Horizontal axes place labels at a fixed indent and shift tick positions by
					// the left border width.
					var tickOffset = (int)BorderThickness.Left;
					DrawTicksPart(canvas, tickMarkCoords, XAxisLabelTopIndent, tickOffset, TextAlignment.Center);
					break;
				case Orientation.Vertical:
					tickOffset = (int)BorderThickness.Top;
					// For a left-aligned vertical axis 60 wide, labelPos is |59 - 10| = 49 with
					// right-aligned text; otherwise it is |0 - 10| = 10 with left-aligned text.
					var labelPos = (HorizontalAlignment == HorizontalAlignment.Left) ? (int)ActualWidth - 1 : 0;
					labelPos = Math.Abs(labelPos - MinDistanceToEdge);
					TextAlignment labelTextAlign = (HorizontalAlignment == HorizontalAlignment.Left) ? TextAlignment.Right : TextAlignment.Left;
					DrawTicksPart(canvas, tickMarkCoords, labelPos, tickOffset, labelTextAlign);
					break;
			}
		}

		private void DrawTicksPart(Canvas canvas, TickMarkCoordinates tickMarkCoords, int labelPos, int tickOffset, TextAlignment labelTextAlign)
		{
			ScientificNumericalNotation numTag = GetScientificNumericalNotation();
			// Minor ticks never get labels and always use ScientificNumericalNotation.None; major
			// ticks use the axis settings.
			DrawTickLabels(canvas, tickMarkCoords.MinorTicks, tickMarkCoords.MinorTickCoordinates,
				labelPos, tickOffset, labelTextAlign, MinorTickLineStyle, DrawMinorTicks, false, ScientificNumericalNotation.None);
			DrawTickLabels(canvas, tickMarkCoords.MajorTicks, tickMarkCoords.MajorTickCoordinates,
					 labelPos, tickOffset, labelTextAlign, MajorTickLineStyle,
					 DrawMajorTicks, DrawLabels,
					 numTag);
		}

		private void DrawTickLabels(Canvas canvas, double[] ticks, int[] tickCoords, int labelPos, int tickOffset, TextAlignment labelTextAlign,
			Style tickStyle, bool drawTicks, bool drawLabels, ScientificNumericalNotation numTag = ScientificNumericalNotation.None)
		{
			AxisOrientation direction = IsXAxis ? AxisOrientation.XDirection : AxisOrientation.YDirection;
			// Starts as a zero-size rectangle at the origin. A label is added only when its
			// rectangle does not intersect the stored one, and an added label becomes the new
			// stored rectangle.
			Rect lastLabelRect = new Rect();
			int tickIndex = 0;
			foreach (int coord in tickCoords)
			{
				if (IsInBounds(coord))
				{
					// Out-of-bounds coordinates still advance tickIndex, which keeps
					// ticks[tickIndex] aligned with the coordinate being drawn.
					int tickPos = coord - tickOffset;
					if (drawTicks)
						DrawTick(canvas, tickStyle, direction, tickPos);

					if (drawLabels)
					{
						string labelText = LabelFormatter.FormatLabel(ticks[tickIndex]);
						var label = new FormattedText(IsXAxis ? tickPos : labelPos, IsXAxis ? labelPos : tickPos, new Thickness(2), labelText, labelTextAlign, numTag);
						lastLabelRect.Intersect(label.LabelRect);
						if (lastLabelRect.IsEmpty)
						{
							GridExensions.AddLabel(canvas, label, TickTextBrush);
							lastLabelRect = label.LabelRect;
						}
					}
				}
				tickIndex++;
			}
		}

		private ScientificNumericalNotation GetScientificNumericalNotation()
		{
			// Only NumericalAxis instances provide a notation; all other axes use None.
			var numericalAxis = this as NumericalAxis;
			if (numericalAxis != null)
				return numericalAxis.ScientificNumericalNotation;
			return ScientificNumericalNotation.None;
		}

		protected void DrawTick(Canvas canvas, Style tickStyle, AxisOrientation direction, int atPoint)
		{
			Line line = new Line();
			line.Style = tickStyle;
			switch (direction)
			{
				case AxisOrientation.YDirection:
					// Y ticks are horizontal lines at atPoint + 0.5. For left-aligned axes they
					// start at the canvas's right edge; the line's X2 otherwise comes from the
					// tick style.
					line.X1 = 0;
					line.Y1 = atPoint + .5;
					line.Y2 = atPoint + .5;
					if (HorizontalAlignment == HorizontalAlignment.Left)
					{
						line.X2 = AxisCanvas.ActualWidth - line.X2;
						line.X1 = AxisCanvas.ActualWidth;
					}
					break;
				default: // Horizontal
					// X ticks are vertical lines starting at y = 0, with their length taken from
					// the style's Y2.
					line.X1 = atPoint + .5;
					line.X2 = atPoint + .5;
					line.Y1 = 0;
					break;
			}
			canvas.Children.Add(line);
		}

		/// <summary>
		/// Accepts coordinates strictly between 10 and the grid panel size minus 10; for example, a
		/// panel 400 wide accepts 11 to 389.
		/// </summary>
		protected bool IsInBounds(int coord)
		{
			var processCoord = coord;
			var tickBoundDist = MinDistanceToEdge;
			if (processCoord > tickBoundDist)
			{
				if (IsXAxis)
					return coord < AssociatedPlot.GridPanel.Width - MinDistanceToEdge;
				else
					return coord < AssociatedPlot.GridPanel.Height - MinDistanceToEdge;
			}
			return false;
		}

		private void ClearAxisCanvasWithUiThreadCheck()
		{
			if (IsAxisCanvasDefined())
				AxisCanvas.Children.Clear();
		}

		private bool IsAxisCanvasDefined()
		{
			return AxisCanvas != null;
		}

		/// <summary>
		/// Does nothing without a plot or while the plot is suspended; otherwise asks the plot to
		/// redraw.
		/// </summary>
		private void InvalidateParent()
		{
			if (AssociatedPlot == null || AssociatedPlot.IsSuspended)
				return;
				
			AssociatedPlot.InvalidateElement();
		}

		#endregion

		#region Event Handlers		
		void HandleVisibleRangeValueChanged(object sender, PropertyChangedEventArgs e)
		{
			// Rebuilds the range as it was before the edit. The event args must be
			// PropertyChangedEventArgsWithValues for LowerBound and UpperBound changes.
			IComparable oldLowerBound = VisibleRange.LowerBound;
			IComparable oldUpperBound = VisibleRange.UpperBound;

			switch (e.PropertyName)
			{
				case "LowerBound":
					oldLowerBound = (e as WpfHelper.PropertyChangedEventArgsWithValues).OldValue as IComparable;
					break;
				case "UpperBound":
					oldUpperBound = (e as WpfHelper.PropertyChangedEventArgsWithValues).OldValue as IComparable;
					break;
			}

			var oldRange = RangeFactory.NewWithMinMax(VisibleRange, oldLowerBound, oldUpperBound);

			if (HasVisibleRangeChanged(oldRange, VisibleRange))
			{
				BindingExpression binding = GetBindingExpression(VisibleRangeProperty);
				// Bindings with an Explicit update trigger are left alone; other bindings are
				// pushed to their source and then refreshed.
				if (binding != null && binding.ParentBinding.UpdateSourceTrigger != UpdateSourceTrigger.Explicit)
				{
					binding.UpdateSource();
					binding.UpdateTarget();
				}
			}
		}

		bool HasVisibleRangeChanged(IRange oldRange, IRange newRange)
		{
			return false;
		}
		#endregion

		#region Dependency Property Change Handlers
		private static void OnAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AxisBase axisBase = d as AxisBase;
			if (axisBase != null && axisBase.AssociatedPlot != null)
			{
				// Removing and re-adding the axis in the plot's YAxes makes the plot process it
				// again with the new alignment.
				axisBase.AssociatedPlot.YAxes.Remove(axisBase);
				axisBase.AssociatedPlot.YAxes.Add(axisBase);
			}

			InvalidateParent(d, e);
		}

		private static void OnLabelFormatterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AxisBase ab = d as AxisBase;
			if (ab != null)
			{
				// Only the new formatter is initialized with this axis, and no redraw is
				// requested.
				var lf = e.NewValue as ILabelFormatter;
				if (lf != null)
					lf.Init(ab);
			}
		}

		private static void OnVisibleRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AxisBase axisBase = (AxisBase)d;
			if (axisBase.updatingVisibleRange)
				return;

			// Changes made off the UI thread are re-posted to the dispatcher and handled there.
			if (axisBase.Dispatcher.CheckAccess() == false)
			{
				Action action = () => OnVisibleRangeChanged(d, e);
				axisBase.Dispatcher.BeginInvoke(action);
				return;
			}

			IRange old = e.OldValue as IRange;
			IRange value = e.NewValue as IRange;

			if (old != null)
				old.PropertyChanged -= axisBase.HandleVisibleRangeValueChanged;
			// A null new range only drops the old subscription and does not invalidate the plot.
			if (value == null)
				return;

			value.PropertyChanged += axisBase.HandleVisibleRangeValueChanged;
			axisBase.HasVisibleRangeChanged(old, value);

			InvalidateParent(d, e);
		}

		private static void OnVisibleRangeLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AxisBase axisBase = (AxisBase)d;
			if (axisBase.updatingVisibleRange)
				return;

			if (!((double)e.NewValue).IsDefined())
				return;

			if (axisBase.Dispatcher.CheckAccess() == false)
			{
				Action action = () => OnVisibleRangeLengthChanged(d, e);
				axisBase.Dispatcher.BeginInvoke(action);
				return;
			}

			if ((double)e.OldValue == (double)e.NewValue)
				return;

			// For example, with a MovingRange, data ending at 100 and a visible range of 0..60 set
			// to length 30, the range becomes 70..100. In other cases UpperBound becomes
			// LowerBound plus the length.
			if (axisBase.RangeMode == AxisRangeMode.MovingRange && (double)axisBase.VisibleRange.Difference > (double)e.NewValue
				&& (double)axisBase.ChannelSet.XRange.UpperBound > (double)e.NewValue)
			{
				axisBase.VisibleRange.LowerBound = (IComparable)((double)axisBase.ChannelSet.XRange.UpperBound - (double)e.NewValue);
				axisBase.VisibleRange.UpperBound = axisBase.ChannelSet.XRange.UpperBound;
			}
			else
			{
				axisBase.VisibleRange.UpperBound = (IComparable)((double)axisBase.VisibleRange.LowerBound + (double)e.NewValue);
			}

			InvalidateParent(d, e);
		}

		protected static void InvalidateParent(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var axisBase = (AxisBase)d;
			// Changes made before the template is applied do not reach the plot.
			if (axisBase.IsAxisCanvasDefined())
				axisBase.InvalidateParent();
		}

		private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AxisBase axisBase = (AxisBase)d;

			// Only a change to Vertical, after the template is applied, reorders the container.
			if (axisBase != null && axisBase.axisContainer != null && (Orientation)e.NewValue == Orientation.Vertical)
			{
				axisBase.ReodrderAxisContainer();
			}
		}
		#endregion
	}
}
