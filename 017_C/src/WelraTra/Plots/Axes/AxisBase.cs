/*
 * Provides the abstract WPF axis control: range, tick, label and layout settings are dependency
 * properties, and most of their change callbacks ask the associated channel plot to redraw.
 * Derived axes supply the range, delta and tick calculations and decide which range types they
 * accept. OnBeginRenderPass builds two coordinate converters from the current VisibleRange and
 * plot size, and tick positions are mapped to pixels through the first of them, so coordinates
 * stay at zero until it has run. OnArrangeAxis lets the derived axis compute its deltas, measures
 * the labels and tick lines, and sizes the template canvas. When the range is missing, undefined
 * or not increasing, it returns an empty size and does nothing else.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WelraTra.Helper;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Events;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots.Axes
{
	/// <summary>
	/// A base class implementing a number of behaviors used by derived axes
	/// </summary>
	[TemplatePart(Name = "PART_AxisCanvas", Type = typeof(Canvas))]
	[TemplatePart(Name = "PART_AxisContainer", Type = typeof(StackPanel))]
	public abstract partial class AxisBase : ContentControl, IAxis, IInvalidatable, ISuspendable, INotifyPropertyChanged
	{
		/// <summary>
		/// Registered in the static constructor below; each one is read and written through the CLR
		/// property of the same name.
		/// </summary>
		public static readonly DependencyProperty RangeModeProperty;
		public static readonly DependencyProperty MajorDeltaProperty;
		public static readonly DependencyProperty MinorDeltaProperty;
		public static readonly DependencyProperty MinorsPerMajorProperty;
		public static readonly DependencyProperty ExtendByProperty;

		public static readonly DependencyProperty DataRangeProperty;
		public static readonly DependencyProperty VisibleRangeProperty;
		public static readonly DependencyProperty VisibleRangeLengthProperty;

		public static readonly DependencyProperty OrientationProperty;
		public static readonly DependencyProperty AxisAlignmentProperty;
		public static readonly DependencyProperty IdProperty;
		public static readonly DependencyProperty TurnCoordinatesProperty;

		public static readonly DependencyProperty LabelFormatterProperty;
		public static readonly DependencyProperty TextFormattingProperty;
		public static readonly DependencyProperty AxisTitleProperty;
		public static readonly DependencyProperty TitleFontWeightProperty;
		public static readonly DependencyProperty TitleFontSizeProperty;
		public static readonly DependencyProperty TickTextBrushProperty;

		public static readonly DependencyProperty MajorTickLineStyleProperty;
		public static readonly DependencyProperty MinorTickLineStyleProperty;
		public static readonly DependencyProperty DrawMajorTicksProperty;
		public static readonly DependencyProperty DrawMinorTicksProperty;
		public static readonly DependencyProperty DrawLabelsProperty;

		public static readonly DependencyProperty MaxAutoTicksProperty;
		public static readonly DependencyProperty AutoTicksProperty;

		/// <summary>
		/// Default value of the Id dependency property, so axes that are given no ID share this
		/// value.
		/// </summary>
		public const string DefaultAxisID = "DefaultAxisID";
		/// <summary>
		/// Margin in pixels: IsInBounds drops ticks this close to either end, and vertical labels
		/// are placed this far in from the edge.
		/// </summary>
		protected const int MinDistanceToEdge = 10;
		protected const int MinDistanceBetweenLabels = 2;
		/// <summary>
		/// Vertical position passed as the label position for horizontal axes in DrawTicks.
		/// </summary>
		protected const int XAxisLabelTopIndent = 5;
		string id;

		IRange dataRange;
		bool isDefiningAxis;

		bool isSuspended;


		/// <summary>
		/// Occurs when axis has completed a layout cycle.
		/// </summary>
		public event EventHandler<EventArgs> Arranged;

		/// <summary>
		/// Occurs when the actual range has changed.
		/// </summary>
		public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;



		IChannelSeriesSet channelSet;
		IChannelPlot associatedPlot;

		/// <summary>
		/// Maps data values to axis pixels using the plot's render area. It is rebuilt on every
		/// OnBeginRenderPass and is null before the first call.
		/// </summary>
		protected ICoordinateConverter<double> currentCoordinateConverter;
		/// <summary>
		/// Built from the same axis parameters, but sized to the channel viewport, and for X axes
		/// its bounds are multiplied by 1e6.
		/// </summary>
		protected ICoordinateConverter<double> currentChannelCoordinateConverter;

		Canvas axisCanvas;
		StackPanel axisContainer;
		/// <summary>
		/// While true, both visible-range change callbacks return immediately, leaving the range
		/// and the plot untouched.
		/// </summary>
		bool updatingVisibleRange;

		bool rangeMode;
		/// <summary>
		/// Size computed by the last MeasureAxisCanvas; GetMaxAutoTicks divides the axis length by
		/// it to estimate how many labels fit.
		/// </summary>
		protected Size LastLabelSize;
		Style majorTickLineStyle;
		Style minorTickLineStyle;
		Brush tickTextBrush;
		string textFormatting;
		ILabelFormatter labelFormatter;
		AxisAlignment axisAlignment;

		public abstract IRange CalculateYRange(RenderPassContext renderPassContext);

		public abstract IRange CalculateXRange();

		public abstract IRange GetMaximumRange();

		/// <summary>
		/// Called by OnArrangeAxis inside an update suspension, so property changes it makes do not
		/// start a tick redraw.
		/// </summary>
		protected abstract void CalculateDelta();

		/// <summary>
		/// Type test that IsValidRange applies before it checks the bounds.
		/// </summary>
		public abstract bool IsOfValidType(IRange range);

		/// <summary>
		/// Called by Invalidate; the result goes to OnDrawAxis, normally after conversion with
		/// GetTickCoordinates.
		/// </summary>
		protected abstract TickMarkCoordinates CalculateTicks();

		/// <summary>
		/// Registers every axis dependency property. Most use InvalidateParent as their change
		/// callback; VisibleRange, VisibleRangeLength, Orientation, AxisAlignment and
		/// LabelFormatter have their own handlers.
		/// </summary>
		static AxisBase()
		{
			RangeModeProperty = DependencyProperty.Register("RangeMode", typeof(AxisRangeMode), typeof(AxisBase), new PropertyMetadata(AxisRangeMode.AutoRange, InvalidateParent));
			MajorDeltaProperty = DependencyProperty.Register("MajorDelta", typeof(IComparable), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			MinorDeltaProperty = DependencyProperty.Register("MinorDelta", typeof(IComparable), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			// Five minor ticks per major tick unless set.
			MinorsPerMajorProperty = DependencyProperty.Register("MinorsPerMajor", typeof(int), typeof(AxisBase), new PropertyMetadata(5, InvalidateParent));
			ExtendByProperty = DependencyProperty.Register("ExtendBy", typeof(IRange<double>), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));

			DataRangeProperty = DependencyProperty.Register("DataRange", typeof(IRange), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			// The handler moves the PropertyChanged subscription from the old range object to the
			// new one, so in-place bound edits are seen too.
			VisibleRangeProperty = DependencyProperty.Register("VisibleRange", typeof(IRange), typeof(AxisBase), new PropertyMetadata(null, OnVisibleRangeChanged));

			// Defaults to NaN.
			VisibleRangeLengthProperty = DependencyProperty.Register("VisibleRangeLength", typeof(double), typeof(AxisBase), new PropertyMetadata(double.NaN, OnVisibleRangeLengthChanged));

			OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AxisBase), new PropertyMetadata(Orientation.Horizontal, OnOrientationChanged));
			AxisAlignmentProperty = DependencyProperty.Register("AxisAlignment", typeof(AxisAlignment), typeof(AxisBase), new PropertyMetadata(Axes.AxisAlignment.Left, OnAlignmentChanged));
			IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(AxisBase), new PropertyMetadata(DefaultAxisID, InvalidateParent));
			TurnCoordinatesProperty = DependencyProperty.Register("TurnCoordinates", typeof(bool), typeof(AxisBase), new PropertyMetadata(false, InvalidateParent));
			LabelFormatterProperty = DependencyProperty.Register("LabelFormatter", typeof(ILabelFormatter), typeof(AxisBase), new PropertyMetadata(null, OnLabelFormatterChanged));
			TextFormattingProperty = DependencyProperty.Register("TextFormatting", typeof(string), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			AxisTitleProperty = DependencyProperty.Register("AxisTitle", typeof(string), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			TitleFontWeightProperty = DependencyProperty.Register("TitleFontWeight", typeof(FontWeight), typeof(AxisBase), new PropertyMetadata(FontWeights.Normal, InvalidateParent));
			TitleFontSizeProperty = DependencyProperty.Register("TitleFontSize", typeof(double), typeof(AxisBase), new PropertyMetadata(12d, InvalidateParent));
			// No default is given, so the brush starts as null.
			TickTextBrushProperty = DependencyProperty.Register("TickTextBrush", typeof(Brush), typeof(AxisBase), new PropertyMetadata(InvalidateParent));

			MajorTickLineStyleProperty = DependencyProperty.Register("MajorTickLineStyle", typeof(Style), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			MinorTickLineStyleProperty = DependencyProperty.Register("MinorTickLineStyle", typeof(Style), typeof(AxisBase), new PropertyMetadata(null, InvalidateParent));
			DrawMajorTicksProperty = DependencyProperty.Register("DrawMajorTicks", typeof(bool), typeof(AxisBase), new PropertyMetadata(true, InvalidateParent));
			DrawMinorTicksProperty = DependencyProperty.Register("DrawMinorTicks", typeof(bool), typeof(AxisBase), new PropertyMetadata(true, InvalidateParent));
			DrawLabelsProperty = DependencyProperty.Register("DrawLabels", typeof(bool), typeof(AxisBase), new PropertyMetadata(true, InvalidateParent));

			// Defaults to 10, the value of MinDistanceToEdge; GetMaxAutoTicks may lower it further
			// to fit the axis length.
			MaxAutoTicksProperty = DependencyProperty.Register("MaxAutoTicks", typeof(int), typeof(AxisBase), new PropertyMetadata(MinDistanceToEdge, InvalidateParent));
			AutoTicksProperty = DependencyProperty.Register("AutoTicks", typeof(bool), typeof(AxisBase), new PropertyMetadata(true, InvalidateParent));
		}

		/// <summary>
		/// Initializes a new instance of <see cref="AxisBase"/>, setting the default style key.
		/// </summary>
		protected AxisBase()
		{
			// Derived axes therefore use the AxisBase template, which must contain PART_AxisCanvas
			// and PART_AxisContainer.
			DefaultStyleKey = typeof(AxisBase);
		}

		#region Properties related to render version

		/// <summary>
		/// Returns the Axis canvas
		/// </summary>
		internal Canvas AxisCanvas
		{
			// Null until OnApplyTemplate has run. IsAxisCanvasDefined tests this, and most drawing
			// and invalidation paths are skipped while it is null.
			get
			{
				return axisCanvas;
			}
		}

		/// <summary>
		/// Gets or sets an ID to identify the current axis.
		/// </summary>
		public string ID
		{
			get { return (string)GetValue(IdProperty); }
			set { SetValue(IdProperty, value); }
		}

		/// <summary>
		/// The range currently shown by the axis.
		/// </summary>
		[TypeConverter(typeof(WpfHelper.StringToDoubleRangeTypeConverter))]
		public IRange VisibleRange
		{
			get { return (IRange)GetValue(VisibleRangeProperty); }
			set { SetValue(VisibleRangeProperty, value); }
		}

		public double VisibleRangeLength
		{
			get { return (double)GetValue(VisibleRangeLengthProperty); }
			set { SetValue(VisibleRangeLengthProperty, value); }
		}

		/// <summary>
		/// A range defined by the processed data. Specifically, its LowerBound will contain the minimum level
		/// of all processed data series and its UpperBound will hold the max level.
		/// </summary>
		public IRange DataRange
		{
			get { return (IRange)GetValue(DataRangeProperty); }
			set { SetValue(DataRangeProperty, value); }
		}

		/// <summary>
		/// Null whenever no plot is associated, which makes OnArrangeAxis return an empty size.
		/// </summary>
		public IChannelSeriesSet ChannelSet
		{
			get
			{
				if (AssociatedPlot == null)
					return null;
				return AssociatedPlot.ChannelSeriesSet;
			}
		}

		/// <summary>
		/// Plain CLR property that raises PropertyChanged. GetAxisParams, OnBeginRenderPass and
		/// IsInBounds dereference it without a null check, so it has to be set before rendering.
		/// </summary>
		public IChannelPlot AssociatedPlot
		{
			get { return associatedPlot; }
			set
			{
				associatedPlot = value;
				OnPropertyChanged("AssociatedPlot");
			}
		}

		/// <summary>
		/// Derived only from Orientation: Horizontal means X axis and Vertical means Y axis.
		/// </summary>
		public bool IsXAxis
		{
			get { return Orientation == Orientation.Horizontal; }
		}

		public bool IsDefiningAxis
		{
			get { return isDefiningAxis; }
			set
			{
				isDefiningAxis = value;
			}
		}

		public string AxisTitle
		{
			get { return (string)GetValue(AxisTitleProperty); }
			set { SetValue(AxisTitleProperty, value); }
		}

		public FontWeight TitleFontWeight
		{
			get { return (FontWeight)GetValue(TitleFontWeightProperty); }
			set { SetValue(TitleFontWeightProperty, value); }
		}

		public double TitleFontSize
		{
			get { return (double)GetValue(TitleFontSizeProperty); }
			set { SetValue(TitleFontSizeProperty, value); }
		}

		public bool TurnCoordinates
		{
			get { return (bool)GetValue(TurnCoordinatesProperty); }
			set { SetValue(TurnCoordinatesProperty, value); }
		}

		public Orientation Orientation
		{
			get { return (Orientation)GetValue(OrientationProperty); }
			set { SetValue(OrientationProperty, value); }
		}

		public AxisAlignment AxisAlignment
		{
			get { return (AxisAlignment)GetValue(AxisAlignmentProperty); }
			set { SetValue(AxisAlignmentProperty, value); }
		}

		public int MaxAutoTicks
		{
			get { return (int)GetValue(MaxAutoTicksProperty); }
			set { SetValue(MaxAutoTicksProperty, value); }
		}

		public bool AutoTicks
		{
			get { return (bool)GetValue(AutoTicksProperty); }
			set { SetValue(AutoTicksProperty, value); }
		}

		/// <summary>
		/// Returns the current coordinate converter used for this axis.
		/// </summary>
		public ICoordinateConverter<double> GetCurrentCoordinateConverter()
		{
			return currentCoordinateConverter;
		}

		/// <summary>
		/// Returns the current coordinate converter used for the viewport of the associated ChannelPlot(@see AssociatedPlot).
		/// </summary>
		public ICoordinateConverter<double> GetCurrentChannelCoordinateConverter()
		{
			return currentChannelCoordinateConverter;
		}

		public IComparable MinorDelta
		{
			get { return (IComparable)GetValue(MinorDeltaProperty); }
			set { SetValue(MinorDeltaProperty, value); }
		}

		public IComparable MajorDelta
		{
			get { return (IComparable)GetValue(MajorDeltaProperty); }
			set { SetValue(MajorDeltaProperty, value); }
		}

		public int MinorsPerMajor
		{
			get { return (int)GetValue(MinorsPerMajorProperty); }
			set { SetValue(MinorsPerMajorProperty, value); }
		}

		public Brush TickTextBrush
		{
			get { return (Brush)GetValue(TickTextBrushProperty); }
			set { SetValue(TickTextBrushProperty, value); }
		}

		public string TextFormatting
		{
			get { return (string)GetValue(TextFormattingProperty); }
			set { SetValue(TextFormattingProperty, value); }
		}

		public ILabelFormatter LabelFormatter
		{
			get { return (ILabelFormatter)GetValue(LabelFormatterProperty); }
			set { SetValue(LabelFormatterProperty, value); }
		}

		public bool DrawMinorTicks
		{
			get { return (bool)GetValue(DrawMinorTicksProperty); }
			set { SetValue(DrawMinorTicksProperty, value); }
		}

		public bool DrawMajorTicks
		{
			get { return (bool)GetValue(DrawMajorTicksProperty); }
			set { SetValue(DrawMajorTicksProperty, value); }
		}

		public Style MajorTickLineStyle
		{
			get { return (Style)GetValue(MajorTickLineStyleProperty); }
			set { SetValue(MajorTickLineStyleProperty, value); }
		}

		public Style MinorTickLineStyle
		{
			get { return (Style)GetValue(MinorTickLineStyleProperty); }
			set { SetValue(MinorTickLineStyleProperty, value); }
		}

		public AxisRangeMode RangeMode
		{
			get { return (AxisRangeMode)GetValue(RangeModeProperty); }
			set { SetValue(RangeModeProperty, value); }
		}

		public bool DrawLabels
		{
			get { return (bool)GetValue(DrawLabelsProperty); }
			set { SetValue(DrawLabelsProperty, value); }
		}


		/// <summary>
		/// False for a null range, an undefined range or a zero range. It does not check the bound
		/// order, which OnArrangeAxis does.
		/// </summary>
		public bool HasValidVisibleRange
		{
			get
			{
				if (VisibleRange == null)
					return false;
				if (!VisibleRange.IsDefined)
					return false;
				return !VisibleRange.IsZero;
			}
		}

		[TypeConverter(typeof(WpfHelper.StringToDoubleRangeTypeConverter))]
		public IRange<double> ExtendBy
		{
			get { return (IRange<double>)GetValue(ExtendByProperty); }
			set { SetValue(ExtendByProperty, value); }
		}

		/// <summary>
		/// Both deltas default to null, so with AutoTicks off this throws when either MajorDelta or
		/// MinorDelta was never set.
		/// </summary>
		internal void CheckValidTickProperties()
		{
			if (AutoTicks == false &&
				(MajorDelta == MajorDeltaProperty.GetMetadata(typeof(AxisBase)).DefaultValue ||
				 MinorDelta == MinorDeltaProperty.GetMetadata(typeof(AxisBase)).DefaultValue))
				throw new InvalidOperationException("The MinDelta, MaxDelta properties have to be set if AutoTicks == False.");
		}

		/// <summary>
		/// Measures and sizes the axis canvas and raises <see cref="Arranged"/>.
		/// </summary>
		public Size OnArrangeAxis()
		{
			// A suspended axis or one without its template canvas reports a zero size.
			if (IsSuspended)
				return new Size();
			if (IsAxisCanvasDefined() == false)
				return new Size();
			// Requires a defined, strictly increasing range, a channel set and a Visible axis. For
			// example, a range of 5..5 or 8..3 yields an empty size.
			if (VisibleRange == null || ChannelSet == null ||
				!VisibleRange.LowerBound.IsDefined() || !VisibleRange.UpperBound.IsDefined() ||
				VisibleRange.UpperBound.CompareTo(VisibleRange.LowerBound) <= 0 ||
				Visibility != Visibility.Visible)
				return new Size();

			// ResumeUpdates only calls Invalidate when ResumeTargetOnDispose is true, so clearing
			// it keeps this suspension from redrawing the ticks.
			using (var suspender = SuspendUpdates())
			{
				suspender.ResumeTargetOnDispose = false;
				CalculateDelta();
			}

			var axisCanvasSize = MeasureAxisCanvas();

			// A canvas with no width or no height is collapsed rather than shown at zero size.
			bool collapseChildren = axisCanvasSize.Width < double.Epsilon || axisCanvasSize.Height < double.Epsilon;
			AxisCanvas.Visibility = AxisCanvas.Visibility = (collapseChildren ? Visibility.Collapsed : Visibility.Visible);

			// X axes span the full control width and take the measured height; Y axes take the
			// measured width and the full control height.
			AxisCanvas.Width = IsXAxis ? ActualWidth : axisCanvasSize.Width;
			AxisCanvas.Height = IsXAxis ? axisCanvasSize.Height : ActualHeight;

			#region Event binding
			if (Arranged != null)
				Arranged(this, EventArgs.Empty);
			#endregion
			return axisCanvasSize;
		}

		internal void ClearAxisCanvas()
		{
			ClearAxisCanvasWithUiThreadCheck();
		}

		/// <summary>
		/// The base version ignores format and returns the value's own ToString.
		/// </summary>
		public virtual string FormatText(IComparable value, string format)
		{
			return value.ToString();
		}

		/// <summary>
		/// Returns the Measured canvas size of the AxisCanvas
		/// </summary>
		protected virtual Size MeasureAxisCanvas()
		{
			// Returns an empty size for a null, undefined or zero range, so nothing is measured
			// without a usable range.
			if (VisibleRange == null)
				return new Size();
			if (!VisibleRange.IsDefined)
				return new Size();
			if (VisibleRange.IsZero)
				return new Size();

			Size textSize = new Size();
			if (DrawLabels)
			{
				textSize = MeasureLongestTickText();
			}

			Size tickSize = new Size();
			if (DrawMinorTicks || DrawMajorTicks)
			{
				tickSize = MeasureTicks();
				textSize.Height += 1;
				textSize.Width += 1;
			}

			Size neededSize = (IsXAxis) ? new Size(textSize.Width, textSize.Height + tickSize.Height) : new Size(textSize.Width + tickSize.Width, textSize.Height);
			LastLabelSize = neededSize;

			return neededSize;
		}

		/// <summary>
		/// Returns the size needed to draw a major tick line.
		/// </summary>
		protected virtual Size MeasureTicks()
		{
			// The tick length comes from the major tick style's Y2 (X axis) or X2 (Y axis), plus
			// one pixel; the other dimension is zero.
			Line measureTick = new Line() { Style = MajorTickLineStyle };
			if (IsXAxis)
			{
				return new Size(0, measureTick.Y2 + 1);
			}
			else
			{
				return new Size(measureTick.X2 + 1, 0);
			}
		}

		/// <summary>
		/// Should return the size of the longest text if drawn with the current set of ticks
		/// </summary>
		/// <returns></returns>
		protected virtual Size MeasureLongestTickText()
		{
			// The base version reserves no room for labels; derived axes that draw labels override
			// this.
			return new Size();
		}

		/// <summary>
		/// Rebuilds both converters from GetAxisParams. VisibleRange and AssociatedPlot must be
		/// non-null here.
		/// </summary>
		public void OnBeginRenderPass()
		{
			var axisParams = GetAxisParams();
			currentCoordinateConverter = CoordinateConverterFactory.Create<double>(axisParams);

			if (AssociatedPlot.RenderPlot != null)
			{
				// The channel converter spans the channel viewport's width for horizontal axes and
				// its height for vertical ones.
				if (AssociatedPlot.ChannelSeriesSet != null)
					axisParams.Width = Orientation == Orientation.Horizontal ? AssociatedPlot.ChannelSeriesSet.ChannelLayout.ChannelViewport.Width : AssociatedPlot.ChannelSeriesSet.ChannelLayout.ChannelViewport.Height;
				if (IsXAxis)
				{
					// Casts each bound straight to double, so X-axis bounds have to be boxed
					// doubles or the cast throws. For example, a 0.5..2 range becomes
					// 500000..2000000.
					axisParams.VisibleLowerBound = (double)VisibleRange.LowerBound * 1e+6;
					axisParams.VisibleUpperBound = (double)VisibleRange.UpperBound * 1e+6;
				}
			}
			currentChannelCoordinateConverter = CoordinateConverterFactory.Create<double>(axisParams);
		}

		/// <summary>
		/// Tests if a range can be used to define this axis. E.g. an IDualIndexRange cannot be used 
		/// to define a linear or logarithmic axis.
		/// </summary>
		/// <param name="range"></param>
		/// <returns></returns>
		public bool IsValidRange(IRange range)
		{
			// Equal bounds count as valid here, unlike in OnArrangeAxis; for example, 3..3 passes
			// while 4..3 does not.
			bool isValidType = IsOfValidType(range);
			if (!isValidType)
				return false;
			if (!range.IsDefined)
				return false;
			return range.LowerBound.CompareTo(range.UpperBound) <= 0;
		}

		/// <summary>
		/// Creates an axis of the same type with the same settings: the properties set on this axis (bound ones excepted) and the tick deltas.
		/// </summary>
		public IAxis Clone()
		{
			// Needs a public parameterless constructor on the concrete type. Locally set values
			// are copied, except read-only properties and bindings, and any ICloneable value is
			// cloned.
			var clone = (AxisBase)Activator.CreateInstance(GetType());
			var localValues = GetLocalValueEnumerator();
			while (localValues.MoveNext())
			{
				var entry = localValues.Current;
				if (entry.Property.ReadOnly || entry.Value is System.Windows.Data.BindingExpressionBase)
					continue;
				var cloneable = entry.Value as ICloneable;
				clone.SetValue(entry.Property, cloneable != null ? cloneable.Clone() : entry.Value);
			}
			// Assigned after the copy loop, so the clone shares these delta objects even when they
			// are cloneable.
			clone.MajorDelta = MajorDelta;
			clone.MinorDelta = MinorDelta;
			return clone;
		}

		/// <summary>
		/// Explicit IAxis members report the laid-out size, not the requested Width and Height.
		/// </summary>
		double IAxis.Width
		{
			get { return ActualWidth; }
		}
		double IAxis.Height
		{
			get { return ActualHeight; }
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised only for AssociatedPlot within AxisBase; dependency properties report their
		/// changes through their metadata callbacks.
		/// </summary>
		protected virtual void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion

		#region IAxis Members
		/// <summary>
		/// These IAxis members forward to the FrameworkElement properties of the same names.
		/// </summary>
		HorizontalAlignment IAxis.HorizontalAlignment
		{
			get { return HorizontalAlignment; }
			set { HorizontalAlignment = value; }
		}

		VerticalAlignment IAxis.VerticalAlignment
		{
			get { return VerticalAlignment; }
			set { VerticalAlignment = value; }
		}

		Visibility IAxis.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}
		#endregion
	}
}
