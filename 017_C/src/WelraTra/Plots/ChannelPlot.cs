using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelraTra.Helper.Extensions;
using WelraTra.Plots.Annotations;
using WelraTra.Plots.Axes;
using WelraTra.Plots.Numerics;
using WelraTra.Plots.Rendering;
using WelraTra.Plots.Series;
using WelraTra.Plots.Utilities;

namespace WelraTra.Plots
{
    /// <summary>
    ///   The core plot control to display a plot of channels
    /// </summary>
    [TemplatePart( Name = "PART_MainGrid",                Type = typeof( MainGridForPlots ) )]
    [TemplatePart( Name = "PART_BottomXAxisArea",              Type = typeof( AxisArea              ) )]
    [TemplatePart( Name = "PART_RenderPlot",                   Type = typeof( RenderPlot            ) )]
    [TemplatePart( Name = "PART_AnnotationOverlayPanel",       Type = typeof( Canvas                ) )]
    [TemplatePart( Name = "PART_LeftYAxisArea",              Type = typeof( AxisArea              ) )]
    [TemplatePart( Name = "PART_RightYAxisArea",             Type = typeof( AxisArea              ) )]
    [TemplatePart( Name = "PART_GridArea", Type = typeof( global::WelraTra.Plots.Axes.GridPanel ) )]
    public class ChannelPlot : Control, IChannelPlot, ISuspendable, IInvalidatableElement
    {
        #region Constructor

        /// <summary>
        ///   Initializes the <see cref="ChannelPlot"/> class.
        /// </summary>
        static ChannelPlot ()
        {
            // The static constructor registers every dependency property once per type, before any
            // instance exists.
            PlotTitleProperty =
                DependencyProperty.Register (
                    "PlotTitle",
                    typeof( string ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null ) );

            ChannelSeriesSetProperty =
                DependencyProperty.Register (
                    "ChannelSeriesSet",
                    typeof( IChannelSeriesSet ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, ChannelSeriesSetChanged ) );

            RenderableChannelSeriesProperty =
                DependencyProperty.Register (
                    "RenderableChannelSeries",
                    typeof( ObservableCollection<IRenderableChannelSeries> ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, RenderableChannelSeriesChanged ) );

            SelectedRenderableChannelSeriesProperty =
                DependencyProperty.Register (
                    "SelectedRenderableChannelSeries",
                    typeof( ObservableCollection<IRenderableChannelSeries> ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null ) );

            FocusedChannelProperty =
                DependencyProperty.Register (
                    "FocusedChannel",
                    typeof( int? ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, FocusedChannelChanged ) );

            MarkFocusedChannelProperty =
                DependencyProperty.Register (
                    "MarkFocusedChannel",
                    typeof( bool ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( true ) );

            XAxisProperty =
                DependencyProperty.Register (
                    "XAxis",
                    typeof( IAxis ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, XAxisChanged ) );

            YAxisProperty =
                DependencyProperty.Register (
                    "YAxis",
                    typeof( IAxis ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, YAxisChanged ) );

            YAxesProperty =
                DependencyProperty.Register (
                    "YAxes",
                    typeof( AxisCollection ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, YAxesChanged ) );

            // Only a change callback is given here, so the default value is null. Each instance
            // gets its own collection in the constructor.
            AnnotationsProperty =
                DependencyProperty.Register (
                    "Annotations",
                    typeof( AnnotationCollection ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( AnnotationsChanged ) );

            GridPanelStyleProperty =
                DependencyProperty.Register (
                    "GridPanelStyle",
                    typeof( Style ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata(  null, StyleChanged ) );

            RenderPlotStyleProperty =
                DependencyProperty.Register (
                    "RenderPlotStyle",
                    typeof( Style ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( null, StyleChanged ) );

            ClipOverlayAnnotationsProperty =
                DependencyProperty.Register (
                    "ClipOverlayAnnotations",
                    typeof( bool ),
                    typeof( ChannelPlot ),
                    new PropertyMetadata ( false ) );

        }

        /// <summary>
        ///   Constructor
        /// </summary>
        public ChannelPlot ()
        {
            SizeChanged += OnSizeChanged;
            Loaded      += OnLoaded;
            Unloaded    += OnUnloaded;
            DefaultStyleKey = typeof( ChannelPlot );

            channelPlotRenderer = new ChannelPlotRenderer ( this );
            // This stays suspended from construction until Loaded disposes it. Until then,
            // InvalidateElement calls are ignored.
            startupUpdateSuspender = SuspendUpdates ();

            // SetCurrentValue gives each instance its own collections without overriding bindings
            // or styles that set these properties later. It also runs the change callbacks, which
            // attach the collection handlers.
            SetCurrentValue (
                RenderableChannelSeriesProperty,
                new ObservableCollection<IRenderableChannelSeries> () );

            SetCurrentValue (
                YAxesProperty,
                new AxisCollection () );

            SetCurrentValue (
                AnnotationsProperty,
                new AnnotationCollection () );
            
            var inDesignMode = DesignerProperties.GetIsInDesignMode ( this );

        }

        #endregion // Constructor

        #region Event, EventHandler


        /// <summary>
        /// Occurs when the plot has completed a rendering pass
        /// </summary>
        public event EventHandler<EventArgs> Rendered;

        #endregion // Event, EventHandler

        #region Property

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.ChannelSeriesSet" />
        /// </summary>
        public static readonly DependencyProperty ChannelSeriesSetProperty;

        /// <summary>
        ///   Data to plot
        /// </summary>
        public IChannelSeriesSet ChannelSeriesSet
        {
            get => ( IChannelSeriesSet )GetValue ( ChannelSeriesSetProperty );
            set => SetValue ( ChannelSeriesSetProperty, value );
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.Annotations" />
        /// </summary>
        public static readonly DependencyProperty AnnotationsProperty;

        /// <summary>
        ///   Annotations to draw with the plot
        /// </summary>
        public AnnotationCollection Annotations
        {
            get => ( AnnotationCollection )GetValue ( AnnotationsProperty );
            set => SetValue ( AnnotationsProperty, value );
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.XAxis" />
        /// </summary>
        public static readonly DependencyProperty XAxisProperty;

        /// <summary>
        ///   X Axis for the plot
        /// </summary>
        public IAxis XAxis
        {
            get { return (IAxis)GetValue ( XAxisProperty ); }
            set { SetValue ( XAxisProperty, value ); }
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.YAxis" />
        /// </summary>
        public static readonly DependencyProperty YAxisProperty;

        /// <summary>
        ///   Main Y Axis to use for plotting
        /// </summary>
        public IAxis YAxis
        {
            get => ( IAxis )GetValue ( YAxisProperty );
            set => SetValue ( YAxisProperty, value );
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.YAxes" />
        /// </summary>
        public static readonly DependencyProperty YAxesProperty;

        /// <summary>
        ///   Y Axes to display in the plot
        /// </summary>
        public AxisCollection YAxes
        {
            get => ( AxisCollection )GetValue ( YAxesProperty );
            set => SetValue ( YAxesProperty, value );
        }

        /// <summary>
        ///   Backing variable for <see cref="ChannelPlot.AnnotationOverlayPanel" />
        /// </summary>
        Canvas annotationOverlayPanel;

        /// <summary>
        ///   A Panel to render overlay annotations
        /// </summary>
        public Canvas AnnotationOverlayPanel { get { return annotationOverlayPanel; } }

        /// <summary>
        ///   Backing variable for <see cref="ChannelPlot.GridPanel" />
        /// </summary>
        Axes.GridPanel gridPanel;

        /// <summary>
        ///   The grid panel of the plot
        /// </summary>
        public IGridPanel GridPanel { get { return gridPanel; } }

        /// <summary>
        ///   Area hosting the X axis below the plot
        /// </summary>
        AxisArea bottomXAxisArea;

        /// <summary>
        ///   Area hosting the right aligned Y axes
        /// </summary>
        AxisArea rightYAxisArea;

        /// <summary>
        ///   Area hosting the left aligned Y axes
        /// </summary>
        AxisArea leftYAxisArea;

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.GridPanelStyle" />
        /// </summary>
        public static readonly DependencyProperty GridPanelStyleProperty;

        /// <summary>
        ///   Style to set for the gridPanel
        /// </summary>
        public Style GridPanelStyle
        {
            get => ( Style )GetValue ( GridPanelStyleProperty );
            set => SetValue ( GridPanelStyleProperty, value );
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.RenderPlotStyle" />
        /// </summary>
        public static readonly DependencyProperty RenderPlotStyleProperty;

        /// <summary>
        ///   Style to set for the RenderPlot
        /// </summary>
        public Style RenderPlotStyle
        {
            get => ( Style )GetValue ( RenderPlotStyleProperty );
            set => SetValue ( RenderPlotStyleProperty, value );
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.ClipOverlayAnnotations" />
        /// </summary>
        public static readonly DependencyProperty ClipOverlayAnnotationsProperty;

        /// <summary>
        /// Are the overlay annotations clipped to the size of the grid panel?
        /// </summary>
        public bool ClipOverlayAnnotations
        {
            get { return (bool)GetValue ( ClipOverlayAnnotationsProperty ); }
            set { SetValue ( ClipOverlayAnnotationsProperty, value ); }
        }


        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.RenderableChannelSeries" />
        /// </summary>
        public static readonly DependencyProperty RenderableChannelSeriesProperty;

        /// <summary>
        ///   Channel series handed to the render plot.
        /// </summary>
        public ObservableCollection<IRenderableChannelSeries> RenderableChannelSeries
        {
            get { return (ObservableCollection<IRenderableChannelSeries>)GetValue ( RenderableChannelSeriesProperty ); }
            set { SetValue ( RenderableChannelSeriesProperty, value ); }
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.SelectedRenderableChannelSeries" />
        /// </summary>
        public static readonly DependencyProperty SelectedRenderableChannelSeriesProperty;

        /// <summary>
        ///   Selected channel series.
        /// </summary>
        public ObservableCollection<IRenderableChannelSeries> SelectedRenderableChannelSeries
        {
            get { return (ObservableCollection<IRenderableChannelSeries>)GetValue ( SelectedRenderableChannelSeriesProperty ); }
            private set { SetValue ( SelectedRenderableChannelSeriesProperty, value ); }
        }

        /// <summary>
        ///   Backing field for <see cref="ChannelPlot.RootGrid" />
        /// </summary>
        MainGridForPlots rootGrid;

        /// <summary>
        ///   RootGrid of the control.
        /// </summary>
        public MainGridForPlots RootGrid { get { return rootGrid; } }

        /// <summary>
        ///   Is an update required?
        /// </summary>
        volatile bool isDirty;

        /// <summary>
        ///   Is an update required? This field is available in the assembly so that legacy methods providing
        ///   for compatibility between the old <see cref="ChannelGrid"/> and new <see cref="ChannelPlot"/>
        ///   may be removed eventually.
        /// </summary>
        internal bool IsDirty { get { return isDirty; } set { isDirty = value; } }

        /// <summary>
        ///   Backing field for <see cref="RenderPlot"/>
        /// </summary>
        IRenderPlot renderPlot;

        /// <summary>
        ///   Rendering component
        /// </summary>
        public IRenderPlot RenderPlot
        {
            get { return renderPlot; }
            set { renderPlot = value; }
        }

        /// <summary>
        ///   Is the control loaded?
        /// </summary>
        bool isLoaded;

        /// <summary>
        ///   Is a render operation occuring?
        /// </summary>
        bool isRendering;

        /// <summary>
        ///   Provide the main rendering logic.
        /// </summary>
        readonly IChannelPlotRenderer channelPlotRenderer;

        /// <summary>
        ///   Suspend updates during startup; applied at load time
        /// </summary>
        IUpdateSuspender startupUpdateSuspender;

        /// <summary>
        ///   Hightlight the currently focused channel?
        /// </summary>
        public static readonly DependencyProperty MarkFocusedChannelProperty;

        /// <summary>
        ///   Actually highlight the currently focused channel?
        /// </summary>
        public bool MarkFocusedChannel
        {
            get { return (bool)GetValue ( MarkFocusedChannelProperty ); }
            set { SetValue ( MarkFocusedChannelProperty, value ); }
        }


        /// <summary>
        ///   Backing field for <see cref="FocusedChannelProperty"/>
        /// </summary>
        public static readonly DependencyProperty FocusedChannelProperty;

        /// <summary>
        ///   Focused Channel Index.
        /// </summary>
        public int? FocusedChannel
        {
            get { return (int?)GetValue ( FocusedChannelProperty ); }
            set { SetValue ( FocusedChannelProperty, value ); }
        }

        /// <summary>
        ///   Gets a value indicating whether this instance is suspended.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is suspended; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuspended => UpdateSuspender.GetIsSuspended ( this );

        /// <summary>
        ///   Backing variable for ChannelPlot.PlotTitle
        /// </summary>
        public static readonly DependencyProperty PlotTitleProperty;

        /// <summary>
        ///   Plot's Title. Not used for rendering.
        /// </summary>
        public string PlotTitle
        {
            get { return (string)GetValue ( PlotTitleProperty ); }
            set { SetValue ( PlotTitleProperty, value ); }
        }

        #endregion // Property

        #region Method, Function

        /// <summary>
        ///   Called when the template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate ();

            // cleanup from a previous template application, if any ..
            if ( Annotations != null )
                Annotations.ParentPlot = null;

            // The parts of a previous template are emptied, so axes and series are not left in
            // parts that are no longer used.
            if ( bottomXAxisArea != null )
                bottomXAxisArea.Children.Clear ();

            if ( rightYAxisArea != null )
                rightYAxisArea.Children.Clear ();

            if ( leftYAxisArea != null )
                leftYAxisArea.Children.Clear ();

            if ( renderPlot != null )
                renderPlot.ClearSeries ();


            // Apply a new template, if any ..
            rootGrid = GetAndAssertTemplateChild<MainGridForPlots> ( "PART_MainGrid" );
            // Every part is required, and a missing part or one of the wrong type throws.
            renderPlot = GetAndAssertTemplateChild<RenderPlot> ( "PART_RenderPlot" );
            annotationOverlayPanel = GetAndAssertTemplateChild<Canvas> ( "PART_AnnotationOverlayPanel" );
            gridPanel = GetAndAssertTemplateChild<Axes.GridPanel> ( "PART_GridArea" );
            bottomXAxisArea = GetAndAssertTemplateChild<AxisArea> ( "PART_BottomXAxisArea" );
            rightYAxisArea = GetAndAssertTemplateChild<AxisArea> ( "PART_RightYAxisArea" );
            leftYAxisArea = GetAndAssertTemplateChild<AxisArea> ( "PART_LeftYAxisArea" );

            // Axes set before the template existed could not be placed, so they are applied here.
            if ( XAxis != null )
                bottomXAxisArea.ApplyAxis ( XAxis );

            if ( YAxes != null && YAxes.Count > 0 )
            {
                foreach ( IAxis axis in
                          YAxes.Where ( d => d.AxisAlignment == AxisAlignment.Right ) )
                {
                    rightYAxisArea.ApplyAxis ( axis );
                }
                foreach ( IAxis axis in
                          YAxes.Where ( d => d.AxisAlignment == AxisAlignment.Left ) )
                {
                    leftYAxisArea.ApplyAxis ( axis );
                }
            }

            // YAxis always goes to the left area, whatever its AxisAlignment.
            if ( YAxis != null )
                leftYAxisArea.ApplyAxis ( YAxis );


            if ( GridPanelStyle != null )
                gridPanel.Style = GridPanelStyle;

            if ( RenderPlotStyle != null )
                ( renderPlot as RenderPlot ).Style = RenderPlotStyle;

            // This restores the link that was cleared at the start of this method.
            if ( Annotations != null )
                Annotations.ParentPlot = this;

            // Series added before the template had no render plot to join, so all of them are
            // handed over again here.
            RenderableChannelSeries.EnumerableForEach ( AddChannelSeries );

        }

        /// <summary>
        ///   Remove all series currently used for plotting
        /// </summary>
        public void ClearSeries ()
        {
            ChannelSeriesSet.Clear ();
        }

        /// <summary>
        ///   Range of the Y values within <paramref name="xRange"/> of the channel series shown on <paramref name="yAxis"/>
        /// </summary>
        /// <returns>null if no channel series on the axis has data there</returns>
        public IRange GetWindowedYRange ( IAxis yAxis, IRange xRange )
        {
            // Only series on the given axis that carry data are combined. When none match, the
            // result stays null.
            IRange yRange = null;
            foreach ( var crs in RenderableChannelSeries.Where ( d => d.YAxisId == yAxis.ID && d.ChannelSeries != null ) )
            {
                yRange = RangeFactory.Union ( yRange, crs.ChannelSeries.GetWindowedYRange ( xRange ) );
            }
            return yRange;
        }

        /// <summary>
        ///   Arrange the channelplot
        /// </summary>
        /// <returns>The width and height of the control after the Arrange operation has been completed.</returns>
        public Size OnArrangeChannelPlot ()
        {
            // The bitmap is recreated before the size is reported, so the returned size matches
            // the new bitmap.
            if ( RenderPlot.NeedsResizing )
                RenderPlot.RecreateWriteableBitmap();

            return new Size ( RenderPlot.ActualWidth, RenderPlot.ActualHeight );
        }

        /// <summary>
        ///   Retrieve templated child, if it throws, or returns null, throw an exception
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="childName"> </param>
        /// <returns> </returns>
        protected T GetAndAssertTemplateChild<T> ( string childName ) where T : class
        {
            var t = GetTemplateChild ( childName ) as T;
            if ( t == null )
                throw new InvalidOperationException (
                    string.Format (
                        "Unable to Apply the Control Template. {0} is missing or of the wrong type", childName ) );
            return t;
        }

        /// <summary>
        ///   Suspend Updates.
        /// </summary>
        /// <returns>a disposable UpdateSuspender object</returns>
        public IUpdateSuspender SuspendUpdates ()
        {
            return new UpdateSuspender ( this );
        }

        /// <summary>
        ///   Called when a suspender is disposed. Contains logic for when to refresh the UI
        /// </summary>
        /// <param name="suspender">The suspender that's resuming updates</param>
        public void ResumeUpdates ( IUpdateSuspender suspender )
        {
            if ( suspender.ResumeTargetOnDispose )
                InvalidateElement ();
        }

        /// <summary>
        ///   Part of the suspendable contract; has no effect on this control
        /// </summary>
        public void DecrementSuspend ()
        {
        }

        /// <summary>
        ///   Redraw the channel plot
        /// </summary>
        public void InvalidateElement ()
        {
            // No-op when suspended
            if ( IsSuspended )
                return;

            // Require a redraw otherwise
            isDirty = true;
        }

        /// <summary>
        ///   Completely redraw the display (this is less perfomant option if partial updates are available)
        /// </summary>
        public void CompleteRedraw ()
        {
            if ( IsSuspended )
                return;
            // CompleteRedraw also asks the grid panel for a full redraw. The grid panel is null
            // until the template is applied.
            isDirty = true;
            gridPanel?.CompleteRedraw ();
        }

        /// <summary>
        ///   Execute the Render Event
        /// </summary>
        void Render ( object o, EventArgs e )
        {
            // Frames before Loaded are ignored. isRendering stops a new frame from starting while
            // a pass is still running.
            if ( !isLoaded )
                return;

            if ( isRendering )
                return;
            isRendering = true;
            // The render loop runs synchronously on this thread, and it clears isRendering when it
            // finishes.
            new Action ( RenderLoop ).Invoke ();
        }

        /// <summary>
        ///   Raises the rendered event after a rendering pass has occured.
        /// </summary>
        internal void RaiseRendered ()
        {
            Rendered?.Invoke ( this, EventArgs.Empty );
        }

        #endregion // Method, Function

        #region Method, Event

        /// <summary>
        ///   Size of the control has changed
        /// </summary>
        void OnSizeChanged ( object sender, SizeChangedEventArgs e )
        {
            // A size change marks the plot dirty directly, so it takes effect even while updates
            // are suspended.
            isDirty = true;
        }

        /// <summary>
        ///   Loaded event for the control
        /// </summary>
        void OnLoaded ( object sender, RoutedEventArgs e )
        {
            // If we had initial load-time suspension go ahead and cancel it.
            if ( startupUpdateSuspender != null )
            {
                // Setting the field to null makes sure a later Loaded, after an unload and reload,
                // does not dispose the suspender twice.
                startupUpdateSuspender.Dispose ();
                startupUpdateSuspender = null;
            }
            isLoaded =  true;
            if ( !DesignerProperties.GetIsInDesignMode ( this ) )
            {
                // The per-frame hook is registered only outside design mode. OnUnloaded removes it
                // again.
                CompositionTarget.Rendering += Render;
                if ( RootGrid != null )
                    RootGrid.MouseLeftButtonUp += RootGridOnMouseLeftButtonUp;
            }
        }

        /// <summary>
        ///   Unloaded event for the control
        /// </summary>
        void OnUnloaded ( object sender, RoutedEventArgs e )
        {
            // CompositionTarget.Rendering is static, so the handler must be removed to stop it
            // holding the control and rendering while unloaded.
            CompositionTarget.Rendering -= Render;
            if ( RootGrid != null )
                RootGrid.MouseLeftButtonUp -= RootGridOnMouseLeftButtonUp;
        }

        /// <summary>
        ///   A Mouse Gesture to Change Highlighted Channel
        /// </summary>
        private void RootGridOnMouseLeftButtonUp ( object sender, MouseButtonEventArgs e )
        {
            Point rootGridClickPoint = e.GetPosition ( RootGrid );
            // The click is converted into render plot coordinates, and clicks outside the render
            // plot are ignored.
            if ( RenderPlot.IsPointWithinBounds ( RootGrid.TransformPoint ( rootGridClickPoint, RenderPlot ) ) )
            {
                if ( ChannelSeriesSet != null )
                {
                    var id = ChannelSeriesSet.ChannelLayout.GetChannelForViewPortLocation (
                        RootGrid.TransformPoint ( rootGridClickPoint, RenderPlot ) );
                    // A click that hits no channel leaves the focus unchanged.
                    if ( id.HasValue )
                        FocusedChannel = id.Value;
                }
            }
        }

        #endregion // Method, Event

        #region Method, StaticAccessor

        /// <summary>
        ///   Focused channel has changed
        /// </summary>
        static void FocusedChannelChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            // An id that is null or not in the current channel layout clears the highlight.
            // Nothing changes while marking is off or before the grid panel exists.
            if ( rs.MarkFocusedChannel && rs.gridPanel != null )
            {
                var id = (int?)e.NewValue;
                if ( id.HasValue )
                {
                    if ( rs.ChannelSeriesSet != null && rs.ChannelSeriesSet.ChannelLayout.Channels.Contains ( id.Value ) )
                    {
                        rs.gridPanel.FocusedChannel = id;
                        return;
                    }
                }

                rs.gridPanel.FocusedChannel = null;
            }
        }

        /// <summary>
        ///   The Style is changed for either the RenderPlot or GridPanel
        /// </summary>
        static void StyleChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var gp = rs.GridPanel as Axes.GridPanel;
            if ( gp != null )
                gp.Style = rs.GridPanelStyle;

            var rp = rs.renderPlot as RenderPlot;
            if ( rp != null )
                rp.Style = rs.RenderPlotStyle;
        }

        /// <summary>
        ///   Handle the Annotations Property for the collection
        /// </summary>
        static void AnnotationsChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var ac = e.NewValue as AnnotationCollection;
            var od = e.OldValue as AnnotationCollection;

            // The old collection is emptied while its ParentPlot still points to this plot, and
            // only then detached.
            od?.Clear ();

            if ( ac != null )
                ac.ParentPlot = rs;
            if ( od != null )
                od.ParentPlot = null;
        }

        /// <summary>
        ///   Obtain notice when the channel series changes
        /// </summary>
        static void RenderableChannelSeriesChanged (
            DependencyObject d,
            DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var newValue = e.NewValue as ObservableCollection<IRenderableChannelSeries>;
            // Old series are removed and the old collection is unhooked before the new collection
            // is hooked and its series added.
            if ( e.OldValue is ObservableCollection<IRenderableChannelSeries> oldValue )
            {
                foreach ( var nchan in oldValue )
                {
                    rs.RemoveChannelSeries ( nchan );
                }
                oldValue.CollectionChanged -= rs.ColSeriesChanged;
            }

            if ( newValue != null )
            {
                newValue.CollectionChanged += rs.ColSeriesChanged;
                foreach ( var nchan in newValue )
                {
                    rs.AddChannelSeries ( nchan );
                }
            }
        }

        /// <summary>
        ///   RenderableChannelSeries Collection Change Notification
        /// </summary>
        void ColSeriesChanged ( object o, NotifyCollectionChangedEventArgs e )
        {
            switch ( e.Action )
            {
                // A Reset carries no OldItems, so the render plot drops all of its series at once.
                case NotifyCollectionChangedAction.Reset:
                {
                    if ( renderPlot != null )
                        renderPlot.ClearSeries ();
                }
                    break;
            }
            if ( e.OldItems != null )
            {
                e.OldItems.Cast<IRenderableChannelSeries> ().EnumerableForEach ( RemoveChannelSeries );
            }
            if ( e.NewItems != null )
            {
                e.NewItems.Cast<IRenderableChannelSeries> ().EnumerableForEach ( AddChannelSeries );
            }
        }

        /// <summary>
        ///   Obtain notice when the axes change
        /// </summary>
        static void YAxesChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var newValue = e.NewValue as AxisCollection;
            if ( e.OldValue is AxisCollection oldValue )
            {
                foreach ( var nchan in oldValue )
                {
                    rs.RemoveAxis ( nchan );
                }
                oldValue.CollectionChanged -= rs.YAxisesChanged;
            }

            if ( newValue != null )
            {
                newValue.CollectionChanged += rs.YAxisesChanged;
                foreach ( var nchan in newValue )
                {
                    rs.AddAxis ( nchan );
                }
            }
        }

        /// <summary>
        ///   The XAxis property changed
        /// </summary>
        static void XAxisChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            // The area is null until the template is applied. OnApplyTemplate applies the axis
            // later.
            var ic = rs.bottomXAxisArea;
            if ( e.OldValue is IAxis oldValue )
            {
                oldValue.AssociatedPlot = null;
                ic.RemoveAxis ( oldValue );
                if ( ic != null )
                    ic.Children.Remove ( ( UIElement )oldValue );
            }
            if ( e.NewValue is IAxis newValue )
            {
                ic?.ApplyAxis ( newValue );
                // The axis is suspended with ResumeTargetOnDispose cleared, so neither the three
                // property changes nor the Dispose trigger a redraw.
                var iu = newValue.SuspendUpdates ();
                try
                {
                    iu.ResumeTargetOnDispose = false;
                    // The X axis is always horizontal and aligned to the top of its area.
                    newValue.Orientation = Orientation.Horizontal;
                    newValue.AssociatedPlot = rs;
                    newValue.VerticalAlignment = VerticalAlignment.Top;
                }
                finally
                {
                    iu?.Dispose ();
                }
            }
        }

        /// <summary>
        ///   YAxes have changed
        /// </summary>
        void YAxisesChanged ( object o, NotifyCollectionChangedEventArgs e )
        {
            if ( e.OldItems != null )
            {
                foreach ( IAxis ai in e.OldItems )
                {
                    RemoveAxis ( ai );
                }
            }
            if ( e.NewItems != null )
            {
                foreach ( IAxis ai in e.NewItems )
                {
                    AddAxis ( ai );
                }
            }

            // A Reset carries no OldItems, so axes are detached by walking the area children.
            // These areas are expected to hold only IAxis elements.
            if ( e.Action == NotifyCollectionChangedAction.Reset )
            {
                if ( rightYAxisArea != null )
                {
                    foreach ( IAxis yax in rightYAxisArea.Children.Cast<IAxis> () )
                        yax.AssociatedPlot = null;
                    rightYAxisArea.Children.Clear ();
                }
                if ( leftYAxisArea != null )
                {
                    foreach ( IAxis yax in leftYAxisArea.Children.Cast<IAxis> () )
                        yax.AssociatedPlot = null;
                    leftYAxisArea.Children.Clear ();
                }
            }
            
        }

        /// <summary>
        ///   Remove an IAxis and clean up references
        /// </summary>
        void RemoveAxis ( IAxis axis )
        {
            // When this runs from YAxisesChanged, the axis has already left YAxes, and the check
            // skips the removal.
            if ( YAxes.Contains ( axis ) )
                YAxes.Remove ( axis );
            axis.AssociatedPlot = null;
            // The axis is removed from both areas, because its alignment may have changed since it
            // was placed.
            rightYAxisArea.RemoveAxis ( axis );
            leftYAxisArea.RemoveAxis ( axis );
        }

        /// <summary>
        ///   Attach an IAxis to the control
        /// </summary>
        void AddAxis ( IAxis axis )
        {
            // FindAxisArea throws for any alignment other than Left or Right. Before the template,
            // the area is null and placement is left to OnApplyTemplate.
            var carea = FindAxisArea ( axis );

            carea?.ApplyAxis ( axis );
            axis.AssociatedPlot = this;
            axis.Orientation = Orientation.Vertical;
            // AxisBase uses HorizontalAlignment for its label side, its tick side and the order of
            // its container, so it must follow AxisAlignment.
            axis.HorizontalAlignment = axis.AxisAlignment == AxisAlignment.Left ?
                                                        HorizontalAlignment.Left :
                                                        HorizontalAlignment.Right;
        }

        /// <summary>
        ///   Get the correct <see cref="AxisArea"/> based on an
        ///   axis alignment property. 
        /// </summary>
        AxisArea FindAxisArea ( IAxis axis )
        {
            var ia = axis.AxisAlignment;
            if ( ia == AxisAlignment.Left )
                return leftYAxisArea;        
            if ( ia == AxisAlignment.Right )
                return rightYAxisArea;
            throw new InvalidOperationException ();
        }

        static void YAxisChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var oldValue = e.OldValue as IAxis;
            var newValue = e.NewValue as IAxis;
            if ( oldValue != null )
            {
                rs.RemoveAxis ( oldValue );
            }
            if ( newValue != null )
            {
                // The main Y axis goes first in YAxes. The collection handler then attaches it.
                rs.YAxes.Insert ( 0, newValue );
            }
        }

        /// <summary>
        ///   ChannelSeriesSet has changed behind the scenes
        /// </summary>
        static void ChannelSeriesSetChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var rs = (ChannelPlot)d;
            var oldValue = e.OldValue as IChannelSeriesSet;
            // The SeriesUpdated subscription moves from the old set to the new one, so only the
            // current set can mark the plot dirty.
            if ( oldValue != null )
                oldValue.SeriesUpdated -= rs.BlindBorrowUpdate;

            var newValue = e.NewValue as IChannelSeriesSet;
            if ( newValue != null )
                newValue.SeriesUpdated += rs.BlindBorrowUpdate;

            // Reset the rendering elements
            rs.ClearElements ();

            // Prepare to compute the initial render.
            rs.isDirty = true;
        }

        #endregion // Method, StaticAccessor

        #region Method, Internal

        /// <summary>
        /// Clear elements from the rendering context
        /// </summary>
        void ClearElements ()
        {
            // Every series keeps its place in the collection but loses its data and cached render
            // data until it is filled again.
            foreach ( var crs in RenderableChannelSeries )
            {
                crs.CurrentRenderData = null;
                crs.ChannelSeries = null;
            }
        }
        void AddChannelSeries ( IRenderableChannelSeries crs )
        {
            var oldIndex = crs.ChannelSeriesIndex;
            // An existing index is kept. Only an unassigned index of -1 is replaced by the series'
            // position, and IndexOf returns the first position for a series listed twice.
            if ( oldIndex == -1 )
            {
                crs.ChannelSeriesIndex = RenderableChannelSeries.IndexOf ( crs );
            }
            if (renderPlot != null)
                renderPlot.AddSeries ( crs );
        }
        void RemoveChannelSeries ( IRenderableChannelSeries crs )
        {
            // Resetting the index to -1 makes a later add assign a fresh index.
            crs.ChannelSeriesIndex = -1;
            if (renderPlot != null)
            {
                crs.ChannelSeries = null;
                renderPlot.RemoveSeries ( crs );
            }
        }

        /// <summary>
        ///   Main rendering loop of the control
        /// </summary>
        void RenderLoop ()
        {
            // The monitor of the series set is held for the whole pass, so any code that locks the
            // same set waits until rendering ends. Without a set, a new object keeps Enter and
            // Exit paired.
            var trd = ChannelSeriesSet ?? new object ();
            try
            {
                Monitor.Enter ( trd );
                channelPlotRenderer.RenderLoop ();
            }
            finally
            {
                Monitor.Exit ( trd );
                // isRendering is cleared even when rendering throws. Otherwise Render would skip
                // every later frame.
                isRendering = false;
            }
        }

        /// <summary>
        ///   A channel series set has updated
        /// </summary>  
        void BlindBorrowUpdate ( object sender, ChannelSeriesSetUpdatedEventArgs args )
        {
            // Only a resample marks the plot dirty. Other update types are ignored here.
            if (args.ChannelSeriesUpdateType == ChannelSeriesUpdateType.SeriesResampled)
            {
                IsDirty = true;
                return;
            }
        }

        #endregion // Method, Internal

    }
}
