/*
 * Keeps the chart data for one hardware channel as SciChart XY series with X in seconds: raw and
 * down-sampled voltage traces, spike markers, burst segments and experiment-phase bands. Callers
 * set the channel's scaling with SetInputStreamInfo, feed packets through AddElectrodeData, and
 * feed detector output through AddSpikes, AddBursts and SetSpikeDetectorThresholds. Each of these
 * feeds skips data whose channel ID differs from HwChannelID. Timestamps arrive in microseconds
 * and are multiplied by 1e-6, and raw integer samples are multiplied by a factor taken from the
 * stream info. The visible X window comes from an interval and an offset, tracks the newest data
 * while the offset is zero, and its width selects which resolution series the view should show.
 */
namespace BetaScreen.DataDisplays
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using Branelor.DataStream;
    using Branelor.MeaConfigurations;

    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals.Annotations;
    using SciChart.Charting.Visuals.Axes.LabelProviders;
    using SciChart.Data.Model;

    using BetaScreen.Analysis;
    using WpfTools.MVVM;

    /// <summary>
    /// Base view model for a channel trace. The protected fields doDownSampling and displayCanZoom
    /// start as false and only derived types can change them. While doDownSampling is false,
    /// down-sampled input is ignored, and the resolution flags report that only the full-rate
    /// series is visible on a live instrument and that none is visible offline.
    /// </summary>
    public class RawDataDisplayViewModelBase : ViewModelBase
    {
        private int hwChannelID;

        public int HwChannelID
        {
            get
            {
                return hwChannelID;
            }

            // Only the constructor or a derived type can set this. Every feed method compares
            // incoming IDs against it.
            protected set
            {
                this.hwChannelID = value;

                OnChanged(nameof(HwChannelID));
            }
        }

        private string label;

        public string Label
        {
            get
            {
                return label;
            }

            protected set
            {
                this.label = value;

                OnChanged(nameof(Label));
            }
        }

        private ILabelProvider xAxisLabelProvider = new TimeAxisLabelFormatter();

        public ILabelProvider XAxisLabelProvider 
        {
            get 
            { 
                return xAxisLabelProvider; 
            }

            set 
            { 
                if (xAxisLabelProvider != value) 
                { 
                    xAxisLabelProvider = value;
                    OnChanged(nameof(XAxisLabelProvider));
                }
            }
        }

        private ILabelProvider yAxisLabelProvider = new VoltageAxisLabelFormatter(new VoltageResolutionInterval(500000));

        public ILabelProvider YAxisLabelProvider 
        {
            get
            {
                return yAxisLabelProvider;
            }

            set 
            { 
                if (yAxisLabelProvider != value) 
                { 
                    yAxisLabelProvider = value;
                    OnChanged(nameof(YAxisLabelProvider));
                }
            }
        }

        private string xAxisDescription;

        public string XAxisDescription
        {
            get { return xAxisDescription; }
            set
            {
                if (xAxisDescription != value)
                {
                    xAxisDescription = value;

                    OnChanged(nameof(XAxisDescription));
                }
            }
        }

        private string yAxisDescription;

        public string YAxisDescription
        {
            get { return yAxisDescription; }
            set
            {
                if (yAxisDescription != value)
                {
                    yAxisDescription = value;

                    OnChanged(nameof(YAxisDescription));
                }
            }
        }

        /// <summary>
        /// Factor applied to every raw integer sample and to the spike thresholds. It stays 1 until
        /// SetInputStreamInfo finds this channel in the stream info.
        /// </summary>
        private double timeDataMultiplier = 1d;
        /// <summary>
        /// Time between consecutive samples in a chunk, in microseconds. It is used to give each
        /// sample its own timestamp and to size the full-rate FIFO. It keeps the default of 100
        /// until stream info supplies a tick.
        /// </summary>
        private long measurementTickInMicroSeconds = 100;

        /// <summary>
        /// End of the most recent packet, in seconds. UpdateXVisibleRange uses it as the right edge
        /// while the display follows live data.
        /// </summary>
        private double lastDataSeriesFullSampleRateTimestamp;
        /// <summary>
        /// Last X of the frozen zoom snapshot. It plays the same role as the live end timestamp
        /// while zooming is enabled.
        /// </summary>
        private double lastDataSeries4PausedZoomingTimestamp;
        /// <summary>
        /// End time, in seconds, of the last burst point written. It is reused as the X of the NaN
        /// gap point placed before the next burst so that X stays ascending.
        /// </summary>
        private double lastBurstSeriesTimestamp;
        /// <summary>
        /// True when the previous AddBursts call ended with an unfinished burst whose end point is
        /// the last X in burstSeries.
        /// </summary>
        private bool hasDevelopingBurst;
        /// <summary>
        /// Phase of the previous packet. AddElectrodeData compares it with the current phase to
        /// decide whether a band must be closed, opened or extended.
        /// </summary>
        private InfoPhase.enPhase currentForegroundExperimentPhase;

        /// <summary>
        /// Initial window from 0 to 5 seconds, which matches the default interval of 5,000,000 µs.
        /// </summary>
        protected IRange xVisibleRange = new DoubleRange(0d, 5d);

        public IRange XVisibleRange 
        {
            get
            {
                return xVisibleRange; 
            }

            set
            {
                if (this.xVisibleRange != value)
                {
                    this.xVisibleRange = value;
                    OnChanged(nameof(XVisibleRange));
                }
            }
        }

        private long xVisibleIntervalInMicroSeconds = 5000000;

        /// <summary>
        /// Width of the visible window in microseconds. It also selects the resolution series: up
        /// to 10 s uses full rate, above 10 s up to 60 s uses 100 Hz, above 60 s up to 600 s uses
        /// 10 Hz, and anything above that uses 2 Hz.
        /// </summary>
        public long XVisibleIntervalInMicroSeconds
        {
            get
            {
                return xVisibleIntervalInMicroSeconds;
            }

            set
            {
                // The new value is compared with the width of the range currently shown, not with
                // the stored field. For example, with a displayed range of 7.3 to 12.3 s (Diff 5),
                // setting 5,000,000 changes nothing.
                if (value != (long)((double)XVisibleRange.Diff * 1e6))
                {
                    this.xVisibleIntervalInMicroSeconds = value;
                    // Converts the width to whole seconds. For example, 5,000,000 µs gives 5 and
                    // 90,000,000 µs gives 90. AddElectrodeData compares this value against 10 to
                    // choose between raw and down-sampled data for offline instruments.
                    repopulateThreshold = (long)(value * 1e-6);

                    // Recalculate the range first, so that views reacting to the visibility
                    // notifications below already see the new width.
                    UpdateXVisibleRange();

                    OnChanged(nameof(ExplorerXVisibleIntervalOffsetInMicroSeconds));
                    OnChanged(nameof(IsDataSeriesFullSampleRateVisible));
                    OnChanged(nameof(IsDataSeries2HzVisible));
                    OnChanged(nameof(IsDataSeries100HzVisible));
                    OnChanged(nameof(IsDataSeries10HzVisible));
                }
            }
        }

        private long xVisibleIntervalOffsetInMicroSeconds = 0;

        /// <summary>
        /// Left edge of the window in microseconds. Zero means "follow the newest data" rather than
        /// "start at time zero" (see UpdateXVisibleRange).
        /// </summary>
        public long ExplorerXVisibleIntervalOffsetInMicroSeconds
        {
            get
            {
                return xVisibleIntervalOffsetInMicroSeconds;
            }

            set
            {
                // As with the interval, the new value is compared with the Min of the currently
                // displayed range, not with the stored field.
                if (value != (long)((double)XVisibleRange.Min * 1e6))
                {
                    this.xVisibleIntervalOffsetInMicroSeconds = value;
                    UpdateXVisibleRange();

                    OnChanged(nameof(IsDataSeriesCompleteDurationVisible));
                }
            }
        }

        /// <summary>
        /// Offline instruments never show the full-rate series. Without down-sampling it is always
        /// shown, and with down-sampling it is shown only for windows up to 10 s (10,000,000 µs
        /// inclusive).
        /// </summary>
        public bool IsDataSeriesFullSampleRateVisible 
        { 
            get 
            {
                if (isOfflineInstrument)
                {
                    return (false);
                }

                if (doDownSampling)
                {
                    return (XVisibleIntervalInMicroSeconds <= 10000000L);
                }

                return (true); 
            } 
        }

        /// <summary>
        /// Shown only on live, down-sampling displays whose window is above 10 s and at most 60 s.
        /// The bands do not overlap, so at most one of the 100/10/2 Hz flags is true at a time.
        /// </summary>
        public bool IsDataSeries100HzVisible 
        { 
            get 
            {
                if (!isOfflineInstrument && doDownSampling)
                {
                    if ((XVisibleIntervalInMicroSeconds > 10000000L) && (XVisibleIntervalInMicroSeconds <= 60000000L))
                    {
                        return (true); 
                    }
                }

                return (false);
            } 
        }

        public bool IsDataSeries10HzVisible 
        { 
            get 
            {
                if (!isOfflineInstrument && doDownSampling)
                {
                    if ((XVisibleIntervalInMicroSeconds > 60000000L) && (XVisibleIntervalInMicroSeconds <= 600000000L))
                    {
                        return (true); 
                    }
                }

                return (false);
            } 
        }

        public bool IsDataSeries2HzVisible 
        { 
            get 
            { 
                if (!isOfflineInstrument && doDownSampling)
                {
                    if (XVisibleIntervalInMicroSeconds > 600000000L)
                    {
                        return (true); 
                    }
                }

                return (false);
            } 
        }

        /// <summary>
        /// On offline instruments, the complete-duration series is the only trace shown, and only
        /// when down-sampling is on.
        /// </summary>
        public bool IsDataSeriesCompleteDurationVisible 
        { 
            get 
            {
                if (isOfflineInstrument)
                {
                    if (doDownSampling)
                    {
                        return (true);
                    }
                }

                return (false); 
            } 
        }

        /// <summary>
        /// Width of the window in whole seconds, set by the XVisibleIntervalInMicroSeconds setter.
        /// The field is static, so a change made through any instance applies to every instance.
        /// The starting value of 3600 is above 10, so offline instruments use down-sampled data
        /// until a narrower interval is set.
        /// </summary>
        private static long repopulateThreshold = 3600;

        private IRange yRawDataVisibleRange;

        public IRange YRawDataVisibleRange
        {
            get
            {
                return yRawDataVisibleRange; 
            }

            set
            {
                if (yRawDataVisibleRange != value)
                {
                    this.yRawDataVisibleRange = value;
                    OnChanged(nameof(YRawDataVisibleRange));
                }
            }
        }

        /// <summary>
        /// Builds a new 0 to 1 range on every read, so the returned instance never matches an
        /// earlier one by reference.
        /// </summary>
        public IRange YFixedVisibleRange 
        { 
            get
            {
                return (new DoubleRange(0.0, 1.0));
            }
        }

        private bool showSpikes;
        private bool showBursts;
        private bool showExperimentPhases;
        private bool hideThresholdRising;
        private bool hideThresholdFalling;
        private double thresholdRising;
        private double thresholdFalling;
        private bool zoomingEnabled;

        public bool ShowSpikes
        {
            get { return showSpikes; }

            set 
            {
                showSpikes = value;

                OnChanged(nameof(ShowSpikes));
            }
        }

        public bool ShowBursts
        {
            get { return showBursts; }

            set 
            { 
                showBursts = value;

                OnChanged(nameof(ShowBursts));
            }
        }

        public bool ShowExperimentPhases
        {
            get { return showExperimentPhases; }
        
            set 
            { 
                showExperimentPhases = value;

                OnChanged(nameof(ShowExperimentPhases));
            }
        }

        public bool HideThresholdRising
        {
            // A line stays hidden while its threshold is NaN, whatever the flag says. Because the
            // constructor sets NaN, both lines stay hidden until SetSpikeDetectorThresholds
            // supplies values.
            get { return (hideThresholdRising || double.IsNaN(thresholdRising)); }

            set 
            {
                this.hideThresholdRising = value;

                OnChanged(nameof(HideThresholdRising));
            }
        }

        public bool HideThresholdFalling
        {
            get { return (hideThresholdFalling || double.IsNaN(thresholdFalling)); }

            set 
            {
                this.hideThresholdFalling = value;

                OnChanged(nameof(HideThresholdFalling));
            }
        }

        public double ThresholdRising
        {
            get { return thresholdRising; }

            // Raises notifications for the label and the hide state as well, because both getters
            // are derived from this value.
            private set
            {
                this.thresholdRising = value;

                OnChanged(nameof(ThresholdRisingLabel));
                OnChanged(nameof(HideThresholdRising));
                OnChanged(nameof(ThresholdRising));
            }
        }

        public string ThresholdRisingLabel
        {
            // Formats to one decimal place with a µV suffix. For example, 12.345 becomes "12.3µV".
            get { return (string.Format("{0:0.0}", ThresholdRising) + "µV"); }
        }

        public double ThresholdFalling
        {
            get { return thresholdFalling; }

            private set
            {
                this.thresholdFalling = value;

                OnChanged(nameof(ThresholdFallingLabel));
                OnChanged(nameof(HideThresholdFalling));
                OnChanged(nameof(ThresholdFalling));
            }
        }

        public string ThresholdFallingLabel
        {
            get { return (string.Format("{0:0.0}", ThresholdFalling) + "µV"); }
        }

        public bool AutoAxisRangeUpdate
        {
            // Automatic scrolling is the opposite of zooming. AddElectrodeData moves the window
            // only while this is true.
            get { return !ZoomingEnabled; }
        }

        protected bool doDownSampling = false;

        protected bool displayCanZoom = false;

        public bool ZoomingEnabled
        {
            get
            {
                return (zoomingEnabled); 
            }

            set 
            {
                // Every assignment, whether true or false, refreshes the frozen snapshot from the
                // current full-rate data before the change is announced.
                this.zoomingEnabled = value;
                SetupFixedRangeDataSeries();
                OnChanged(nameof(ZoomingEnabled));
                OnChanged(nameof(AutoAxisRangeUpdate));
            }
        }

        private readonly XyDataSeries<double, double> dataSeries100Hz;

        public XyDataSeries<double, double> DataSeries100Hz
        {
            get { return dataSeries100Hz; }
        }

        private readonly XyDataSeries<double, double> dataSeries10Hz;

        public XyDataSeries<double, double> DataSeries10Hz
        {
            get { return dataSeries10Hz; }
        }

        private readonly XyDataSeries<double, double> dataSeries2Hz;

        public XyDataSeries<double, double> DataSeries2Hz
        {
            get { return dataSeries2Hz; }
        }

        private readonly XyDataSeries<double, double> dataSeriesCompleteDuration;

        public XyDataSeries<double, double> DataSeriesCompleteDuration
        {
            get { return dataSeriesCompleteDuration; }
        }

        private readonly XyDataSeries<double, double> dataSeriesFullSampleRate;

        public XyDataSeries<double, double> DataSeriesFullSampleRate
        {
            get { return dataSeriesFullSampleRate; }
        }

        private readonly XyDataSeries<double, double> dataSeries4PausedZooming;

        public XyDataSeries<double, double> DataSeries4PausedZooming
        {
            get { return dataSeries4PausedZooming; }
        }

        private readonly XyDataSeries<double, double> spikeSeries;

        public XyDataSeries<double, double> SpikeSeries
        {
            get { return spikeSeries; }
        }

        private readonly XyDataSeries<double, double> burstSeries;

        public XyDataSeries<double, double> BurstSeries
        {
            get { return burstSeries; }
        }

        private readonly XyDataSeries<double, int> applyPhaseSeries;

        public XyDataSeries<double, int> ApplyPhaseSeries
        {
            get { return applyPhaseSeries; }
        }

        private readonly XyDataSeries<double, int> washInPhaseSeries;

        public XyDataSeries<double, int> WashInPhaseSeries
        {
            get { return washInPhaseSeries; }
        }

        private readonly XyDataSeries<double, int> measurementPhaseSeries;

        public XyDataSeries<double, int> MeasurementPhaseSeries
        {
            get { return measurementPhaseSeries; }
        }

        private readonly MarkerAnnotationsViewModel markerAnnotations;

        public MarkerAnnotationsViewModel MarkerAnnotations
        {
            get { return markerAnnotations; }
        }

        private readonly RoiAnnotationsViewModel roiAnnotations;

        public RoiAnnotationsViewModel RoiAnnotations
        {
            get { return roiAnnotations; }
        }

        private readonly bool isOfflineInstrument;
        /// <summary>
        /// Parameterless constructor that passes a null layout and channel -1. Since no packet
        /// channel should equal -1, the feeds ignore all data on such an instance.
        /// </summary>
        public RawDataDisplayViewModelBase() : this(null, -1)
        {
        }

        public RawDataDisplayViewModelBase(MeaLayout meaLayout, int hwChannelID, bool isOfflineInstrument = false)
        {
            this.HwChannelID = hwChannelID;
            // HwChannelID is set first so that the label is built for the correct ID. An empty
            // label falls back to the numeric ID.
            this.Label = Nomenclature.CreateElectrodeLabel(meaLayout, hwChannelID);

            this.isOfflineInstrument = isOfflineInstrument;

            if (Label == "")
            {
                Label = hwChannelID.ToString();
            }

            // The 100 Hz and 10 Hz series keep at most 6000 points, and the 2 Hz series keeps
            // 14400. The complete-duration series is unbounded. The full-rate capacity is set
            // later in SetInputStreamInfo. Every series rejects unsorted data, so each append is
            // expected to keep X ascending.
            dataSeries100Hz = new XyDataSeries<double, double>() { AcceptsUnsortedData = false, FifoCapacity = 6000 };
            dataSeries10Hz = new XyDataSeries<double, double>() { AcceptsUnsortedData = false, FifoCapacity = 6000 };
            dataSeries2Hz = new XyDataSeries<double, double>() { AcceptsUnsortedData = false, FifoCapacity = 14400 };
            dataSeriesCompleteDuration = new XyDataSeries<double, double>() { AcceptsUnsortedData = false, FifoCapacity = null };
            dataSeriesFullSampleRate = new XyDataSeries<double, double>() { AcceptsUnsortedData = false };
            dataSeries4PausedZooming = new XyDataSeries<double, double>() { AcceptsUnsortedData = false };
            spikeSeries = new XyDataSeries<double, double>() { AcceptsUnsortedData = false };
            burstSeries = new XyDataSeries<double, double>() { AcceptsUnsortedData = false };
            // Phase bands use Y = 1 while a phase is active and Y = -1 to mark where it ends, with
            // up to 36000 points per series.
            applyPhaseSeries = new XyDataSeries<double, int>() { AcceptsUnsortedData = false, FifoCapacity = 36000 };
            washInPhaseSeries = new XyDataSeries<double, int>() { AcceptsUnsortedData = false, FifoCapacity = 36000 };
            measurementPhaseSeries = new XyDataSeries<double, int>() { AcceptsUnsortedData = false, FifoCapacity = 36000 };
            markerAnnotations = new MarkerAnnotationsViewModel();
            roiAnnotations = new RoiAnnotationsViewModel();

            ShowSpikes = true;
            ShowBursts = true;
            ShowExperimentPhases = true;
            // The hide flags are set before the thresholds. The ThresholdRising and
            // ThresholdFalling setters then raise the HideThreshold notifications again with NaN
            // in place, so both lines still read as hidden.
            HideThresholdRising = true;
            HideThresholdFalling = true;
            ThresholdRising = double.NaN;
            ThresholdFalling = double.NaN;
            // This assignment also runs SetupFixedRangeDataSeries once, while the series are still
            // empty.
            ZoomingEnabled = false;
        }

        /// <summary>
        /// Reads the scaling factor and sample tick for this channel from the stream info and sizes
        /// the full-rate FIFO. A channel missing from the stream info leaves the defaults
        /// unchanged. Call it before data arrives, because the factor is applied at the moment
        /// samples are appended.
        /// </summary>
        public void SetInputStreamInfo(InfoStreamAnalog infoStreamAnalog)
        {
            if (infoStreamAnalog.Entities.Contains(HwChannelID))
            {
                InfoChannel inputInfoChannel = infoStreamAnalog.Entities.GetItem(HwChannelID);

                // Converts the channel unit to 1e-6 of its base unit. For example,
                // ConversionFactor 2 with Exponent -9 gives 2 × 1e-9 / 1e-6 = 0.002 per raw count.
                timeDataMultiplier = inputInfoChannel.ConversionFactor * Math.Pow(10, inputInfoChannel.Unit.Exponent) / Math.Pow(10, -6);
                measurementTickInMicroSeconds = inputInfoChannel.Tick;

                // A tick of zero or less would divide by zero, so the capacity is left unchanged
                // in that case.
                if (measurementTickInMicroSeconds > 0)
                {
                    if (doDownSampling)
                    {
                        // Keeps 10 s of samples when down-sampled series cover wider windows, and
                        // 60 s otherwise. For example, a 100 µs tick gives 100,000 or 600,000
                        // points.
                        dataSeriesFullSampleRate.FifoCapacity = (int)(10000000L / measurementTickInMicroSeconds);
                    }
                    else
                    {
                        dataSeriesFullSampleRate.FifoCapacity = (int)(60000000L / measurementTickInMicroSeconds);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one packet. Raw samples for this channel go to the full-rate series on live
        /// instruments and to the complete-duration series offline. Min/max extrema go to the
        /// resolution series. The phase bands are then updated from the packet's From/To, and the
        /// window scrolls unless zooming is enabled. The phase and time bookkeeping runs even when
        /// the packet holds no data for this channel.
        /// </summary>
        public void AddElectrodeData(RawDataPacket<int> rawDataPacket, Dictionary<int, DownSampledElectrodeData> downSampledData = null, InfoPhase.enPhase currentExperimentPhase = InfoPhase.enPhase.Undefined)
        {
            if (rawDataPacket.Data.ContainsKey(HwChannelID))
            {
                // Live instruments always take raw samples. Offline instruments take them only
                // when the window is at most 10 s wide. Above that width, the down-sampled branch
                // below supplies offline data instead.
                if (!isOfflineInstrument || repopulateThreshold <= 10)
                {
                    DataChunk<int> dataChunk = rawDataPacket.Data[HwChannelID];

                    List<double> timestamps = new List<double>();
                    List<double> values = new List<double>();

                    for (int i = 0; i < dataChunk.Data.Length; i++)
                    {
                        // Each sample is offset from the chunk timestamp by its index times the
                        // tick. For example, TimeStamp 1,000,000 µs, tick 100 and i = 3 give
                        // 1,000,300 µs, which is 1.0003 s.
                        timestamps.Add((dataChunk.TimeStamp + i * measurementTickInMicroSeconds) * 1e-6);
                        values.Add(dataChunk.Data[i] * timeDataMultiplier);
                    }

                    if (isOfflineInstrument)
                    {
                        using (dataSeriesCompleteDuration.SuspendUpdates())
                        {
                            dataSeriesCompleteDuration.Append(timestamps, values);
                        }
                    }

                    if (!isOfflineInstrument)
                    {
                        using (dataSeriesFullSampleRate.SuspendUpdates())
                        {
                            dataSeriesFullSampleRate.Append(timestamps, values);
                        }
                    }
                }
            }

            // Down-sampled data is used only when it is supplied, contains this channel, and
            // down-sampling is on. The condition on the next line is the reverse of the raw-sample
            // condition, so offline data comes from exactly one source per call.
            if (downSampledData != null && downSampledData.ContainsKey(HwChannelID) && doDownSampling)
            {
                if (!isOfflineInstrument || repopulateThreshold > 10)
                {
                    if (!isOfflineInstrument)
                    {
                        {
                            List<(long timestamp, int value)> extrema100Hz = downSampledData[HwChannelID].Extrema100Hz;

                            if (extrema100Hz.Count > 0)
                            {
                                List<double> timestamps = new List<double>();
                                List<double> values = new List<double>();

                                foreach (var extremum in extrema100Hz)
                                {
                                    (long timestamp, long value) cast = (extremum.timestamp, extremum.value);

                                    // Extremum timestamps are already absolute microseconds. The
                                    // value is widened to long and then scaled in double
                                    // arithmetic, exactly as raw samples are.
                                    timestamps.Add(cast.timestamp * 1e-6);
                                    values.Add(cast.value * timeDataMultiplier);
                                }

                                using (dataSeries100Hz.SuspendUpdates())
                                {
                                    dataSeries100Hz.Append(timestamps, values);
                                }
                            }
                        }

                        {
                            List<(long timestamp, int value)> extrema10Hz = downSampledData[HwChannelID].Extrema10Hz; 

                            if (extrema10Hz.Count > 0)
                            {
                                List<double> timestamps = new List<double>();
                                List<double> values = new List<double>();

                                foreach (var extremum in extrema10Hz)
                                {
                                    (long timestamp, long value) cast = (extremum.timestamp, extremum.value);

                                    timestamps.Add(cast.timestamp * 1e-6);
                                    values.Add(cast.value * timeDataMultiplier);
                                }

                                using (dataSeries10Hz.SuspendUpdates())
                                {
                                    dataSeries10Hz.Append(timestamps, values);
                                }
                            }
                        }

                        {
                            List<(long timestamp, int value)> extrema2Hz = downSampledData[HwChannelID].Extrema2Hz;

                            if (extrema2Hz.Count > 0)
                            {
                                List<double> timestamps = new List<double>();
                                List<double> values = new List<double>();

                                foreach (var extremum in extrema2Hz)
                                {
                                    (long timestamp, long value) cast = (extremum.timestamp, extremum.value);

                                    timestamps.Add(cast.timestamp * 1e-6);
                                    values.Add(cast.value * timeDataMultiplier);
                                }

                                using (dataSeries2Hz.SuspendUpdates())
                                {
                                    dataSeries2Hz.Append(timestamps, values);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Offline instruments receive a single custom-rate extrema list, which is
                        // appended to the same complete-duration series used by offline raw data.
                        List<(long timestamp, int value)> extremaCustomSampleRate = downSampledData[HwChannelID].ExtremaCustomSampleRate;

                        if (extremaCustomSampleRate.Count > 0)
                        {
                            List<double> timestamps = new List<double>();
                            List<double> values = new List<double>();

                            foreach (var extremum in extremaCustomSampleRate)
                            {
                                (long timestamp, long value) cast = (extremum.timestamp, extremum.value);

                                timestamps.Add(cast.timestamp * 1e-6);
                                values.Add(cast.value * timeDataMultiplier);
                            }

                            using (dataSeriesCompleteDuration.SuspendUpdates())
                            {
                                dataSeriesCompleteDuration.Append(timestamps, values);
                            }
                        }
                    }
                }
            }
            
            // Packet bounds in seconds. From opens or closes a phase band and To extends it.
            double rawDataPacketFrom = rawDataPacket.From * 1e-6;
            double rawDataPacketTo = rawDataPacket.To * 1e-6;

            // When the phase changes, the band of the previous phase is closed with a -1 point at
            // the start of this packet. An Undefined previous phase matches no case, so nothing is
            // written.
            if (currentForegroundExperimentPhase != currentExperimentPhase)
            {
                switch (currentForegroundExperimentPhase)
                {
                    case InfoPhase.enPhase.ApplyCompound:
                        using (applyPhaseSeries.SuspendUpdates()) 
                        {
                            applyPhaseSeries.Append(rawDataPacketFrom, -1);
                        }
                        break;

                    case InfoPhase.enPhase.WashIn:
                        using (washInPhaseSeries.SuspendUpdates())
                        {
                            washInPhaseSeries.Append(rawDataPacketFrom, -1);
                        }
                        break;

                    case InfoPhase.enPhase.Measurement:
                        using (measurementPhaseSeries.SuspendUpdates()) 
                        {
                            measurementPhaseSeries.Append(rawDataPacketFrom, -1);
                        }
                        break;
                }
            }

            // A phase that has just begun opens with two Y = 1 points at From and To. A continuing
            // phase replaces its trailing Y = 1 point with one at the new To, so each band is a
            // start point plus a moving end point.
            switch (currentExperimentPhase)
            {
                case InfoPhase.enPhase.ApplyCompound:
                    using (applyPhaseSeries.SuspendUpdates())
                    {
                        if (currentExperimentPhase != currentForegroundExperimentPhase)
                        {
                            applyPhaseSeries.Append(rawDataPacketFrom, 1);
                            applyPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                        else
                        {
                            // Example: packets 0–1 s and 1–2 s, both in ApplyCompound. The first
                            // writes (0,1) and (1,1). The second removes (1,1) and appends (2,1).
                            // If the next packet, 2–3 s, is WashIn, apply gets (2,-1) and washIn
                            // gets (2,1) and (3,1).
                            if (applyPhaseSeries.Count > 0 && (int)applyPhaseSeries.LatestYValue == 1)
                            {
                                applyPhaseSeries.RemoveAt(applyPhaseSeries.Count - 1);
                            }

                            applyPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                    }
                    break;
                case InfoPhase.enPhase.WashIn:
                    using (washInPhaseSeries.SuspendUpdates()) 
                    {
                        if (currentExperimentPhase != currentForegroundExperimentPhase)
                        {
                            washInPhaseSeries.Append(rawDataPacketFrom, 1);
                            washInPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                        else
                        {
                            if (washInPhaseSeries.Count > 0 && (int)washInPhaseSeries.LatestYValue == 1)
                            {
                                washInPhaseSeries.RemoveAt(washInPhaseSeries.Count - 1);
                            }

                            washInPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                    }
                    break;
                case InfoPhase.enPhase.Measurement:
                    using (measurementPhaseSeries.SuspendUpdates())
                    {
                        if (currentExperimentPhase != currentForegroundExperimentPhase)
                        {
                            measurementPhaseSeries.Append(rawDataPacketFrom, 1);
                            measurementPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                        else
                        {
                            if (measurementPhaseSeries.Count > 0 && (int)measurementPhaseSeries.LatestYValue == 1)
                            {
                                measurementPhaseSeries.RemoveAt(measurementPhaseSeries.Count - 1);
                            }

                            measurementPhaseSeries.Append(rawDataPacketTo, 1);
                        }
                    }
                    break;
            }

            // Recorded whether or not this channel had data, so the live window keeps moving with
            // the stream.
            lastDataSeriesFullSampleRateTimestamp = rawDataPacketTo;
            currentForegroundExperimentPhase = currentExperimentPhase;

            // While zooming, the window is left alone so the user's zoom is not overwritten by
            // incoming packets.
            if (AutoAxisRangeUpdate)
            {
                UpdateXVisibleRange();
            }
        }

        /// <summary>
        /// Scales the detector's integer thresholds with the same factor as the samples. Assigning
        /// them makes the threshold lines visible unless the hide flags are set or the factor
        /// yields NaN.
        /// </summary>
        public void SetSpikeDetectorThresholds(int hardwareChannelID, int positiveThreshold, int negativeThreshold)
        {
            int convertedHardwareChannelID = hardwareChannelID;

            if (convertedHardwareChannelID == HwChannelID)
            {
                ThresholdRising = positiveThreshold * timeDataMultiplier;
                ThresholdFalling = negativeThreshold * timeDataMultiplier;
            }
        }

        /// <summary>
        /// Each spike becomes one point at Y = 0 at its timestamp in seconds. An empty list changes
        /// nothing.
        /// </summary>
        public void AddSpikes(int hardwareChannelId, List<Spike> spikes)
        {
            int convertedHardwareChannelId = hardwareChannelId;

            if (convertedHardwareChannelId == HwChannelID)
            {
                if (spikes.Count > 0)
                {
                    List<double> timestamps = new List<double>();
                    List<double> values = new List<double>();

                    foreach (var spike in spikes)
                    {
                        timestamps.Add(spike.TimeStamp * 1e-6);
                        values.Add(0.0);
                    }

                    using (spikeSeries.SuspendUpdates())
                    {
                        spikeSeries.Append(timestamps, values);
                    }
                }
            }
        }

        /// <summary>
        /// Draws bursts as horizontal segments at Y = 0.5, separated by a point at Y = NaN that
        /// breaks the line. A burst still in progress is drawn up to its current end, and later
        /// calls either extend it or replace its end with the final one. Example: finished burst
        /// 1–2 s gives (1,.5),(2,.5). Developing 3–3.5 s adds (2,NaN),(3,.5),(3.5,.5). Developing
        /// to 4 s adds (4,.5). Finishing at 4.2 s replaces X 4 with 4.2.
        /// </summary>
        public void AddBursts(int hardwareChannelID, List<Burst> newFinishedBursts, Burst developingBurst)
        {
            int convertedHardwareChannelID = hardwareChannelID;

            if (convertedHardwareChannelID == HwChannelID)
            {
                int count = newFinishedBursts.Count;

                if (count > 0 || developingBurst != null)
                {
                    using (burstSeries.SuspendUpdates())
                    {
                        for (int i = 0; i < count; i++)
                        {
                            Burst finishedBurst = newFinishedBursts[i];

                            // The first finished burst after a developing one is that same burst.
                            // Only its last X is replaced with the final end time, and its Y of
                            // 0.5 already in place is kept, so the X and Y counts stay equal.
                            if ((i == 0) && hasDevelopingBurst)
                            {
                                burstSeries.XValues.RemoveAt(burstSeries.XValues.Count - 1);

                                lastBurstSeriesTimestamp = finishedBurst.To * 1e-6;

                                burstSeries.XValues.Add(lastBurstSeriesTimestamp);
                            }
                            else
                            {
                                // A new segment begins with a NaN point at the previous end time,
                                // which breaks the line while keeping X ascending. The very first
                                // segment needs no break.
                                if (burstSeries.XValues.Count > 0)
                                {
                                    burstSeries.XValues.Add(lastBurstSeriesTimestamp);
                                    burstSeries.YValues.Add(double.NaN);
                                }

                                burstSeries.XValues.Add(finishedBurst.From * 1e-6);
                                burstSeries.YValues.Add(0.5);

                                lastBurstSeriesTimestamp = finishedBurst.To * 1e-6;

                                burstSeries.XValues.Add(lastBurstSeriesTimestamp);
                                burstSeries.YValues.Add(0.5);
                            }
                        }

                        if (developingBurst != null)
                        {
                            // A new developing segment is started when bursts were finished in
                            // this call or none was in progress before. Otherwise the same
                            // developing burst is still open and only gains another end point.
                            if (newFinishedBursts.Count > 0 || (newFinishedBursts.Count == 0 && !hasDevelopingBurst))
                            {
                                if (burstSeries.XValues.Count > 0)
                                {
                                    burstSeries.XValues.Add(lastBurstSeriesTimestamp);
                                    burstSeries.YValues.Add(double.NaN);
                                }

                                burstSeries.XValues.Add(developingBurst.From * 1e-6);
                                burstSeries.YValues.Add(0.5);
                            }

                            lastBurstSeriesTimestamp = developingBurst.To * 1e-6;
                            
                            burstSeries.XValues.Add(lastBurstSeriesTimestamp);
                            burstSeries.YValues.Add(0.5);
                        }
                    }
                }

                // Updated even when both inputs are empty, so a developing burst that neither
                // finishes nor continues is no longer treated as open.
                hasDevelopingBurst = (developingBurst != null);
            }
        }

        /// <summary>
        /// Builds the window from the offset and the interval. With a zero offset it anchors the
        /// right edge to the newest timestamp once data extends beyond one window width. For
        /// example, a 5 s interval with the last packet ending at 12.3 s gives 7.3 to 12.3. With
        /// the last end at 3.0 s it stays 0 to 5.
        /// </summary>
        private void UpdateXVisibleRange()
        {
            double rawDataVisibleIntervalOffsetInSeconds = ExplorerXVisibleIntervalOffsetInMicroSeconds * 1e-6;

            double low = rawDataVisibleIntervalOffsetInSeconds;
            double high = rawDataVisibleIntervalOffsetInSeconds + XVisibleIntervalInMicroSeconds * 1e-6;

            if (ExplorerXVisibleIntervalOffsetInMicroSeconds == 0)
            {
                // While zooming, the frozen snapshot's last X is used instead of the live end, so
                // the window stays fixed while packets keep arriving.
                if (ZoomingEnabled)
                {
                    if (lastDataSeries4PausedZoomingTimestamp > XVisibleIntervalInMicroSeconds * 1e-6)
                    {
                        low = lastDataSeries4PausedZoomingTimestamp - XVisibleIntervalInMicroSeconds * 1e-6;
                        high = lastDataSeries4PausedZoomingTimestamp;
                    }
                }
                else
                {
                    if (lastDataSeriesFullSampleRateTimestamp > XVisibleIntervalInMicroSeconds * 1e-6)
                    {
                        low = lastDataSeriesFullSampleRateTimestamp - XVisibleIntervalInMicroSeconds * 1e-6;
                        high = lastDataSeriesFullSampleRateTimestamp;
                    }
                }
            }

            XVisibleRange = new DoubleRange(low, high);
        }

        /// <summary>
        /// Copies the current full-rate points and capacity into the snapshot series and records
        /// its last X. If the full-rate series is empty, the recorded timestamp keeps its previous
        /// value.
        /// </summary>
        private void SetupFixedRangeDataSeries()
        {
            using (dataSeries4PausedZooming.SuspendUpdates()) 
            {
                dataSeries4PausedZooming.Clear();
                dataSeries4PausedZooming.FifoCapacity = dataSeriesFullSampleRate.FifoCapacity;
                dataSeries4PausedZooming.Append(dataSeriesFullSampleRate.XValues, dataSeriesFullSampleRate.YValues);

                if (dataSeries4PausedZooming.XValues.Count > 0)
                {
                    lastDataSeries4PausedZoomingTimestamp = dataSeries4PausedZooming.XValues.Last();
                }
            }
        }

        /// <summary>
        /// Empties every trace, the spike and burst series and both annotation sets, and resets the
        /// burst and phase bookkeeping. Thresholds, label providers and the visible range are not
        /// changed. Passing false keeps the phase bands. Because the previous phase is still reset
        /// to Undefined, the next packet then opens a new band after the existing points.
        /// </summary>
        public void ClearDisplay(bool clearExperimentPhases = true)
        {
            dataSeries100Hz.Clear();
            dataSeries10Hz.Clear();
            dataSeries2Hz.Clear();
            dataSeriesCompleteDuration.Clear();
            dataSeriesFullSampleRate.Clear();
            dataSeries4PausedZooming.Clear();
            lastDataSeriesFullSampleRateTimestamp = 0.0;
            lastDataSeries4PausedZoomingTimestamp = 0.0;

            spikeSeries.Clear();
            burstSeries.Clear();

            if (clearExperimentPhases)
            {
                applyPhaseSeries.Clear();
                washInPhaseSeries.Clear();
                measurementPhaseSeries.Clear();
            }

            MarkerAnnotations.Clear();
            RoiAnnotations.Clear();

            lastBurstSeriesTimestamp = 0;
            hasDevelopingBurst = false;
            currentForegroundExperimentPhase = InfoPhase.enPhase.Undefined;
        }

        /// <summary>
        /// Rebuilds all three phase series from recorded cycles, iterated in ascending key order.
        /// Each phase present in a cycle becomes a closed band, and an empty dictionary simply
        /// leaves the series cleared.
        /// </summary>
        public void SetExplorerExperimentPhases(SortedDictionary<int, InfoCycle> experimentCycles)
        {
            applyPhaseSeries.Clear();
            washInPhaseSeries.Clear();
            measurementPhaseSeries.Clear();

            if (experimentCycles.Count == 0)
            {
                return;
            }

            foreach (var cycle in experimentCycles.Values)
            {
                if (cycle.Phases.ContainsKey(InfoPhase.enPhase.ApplyCompound))
                {
                    double beginTimestamp = cycle.Phases[InfoPhase.enPhase.ApplyCompound].TimestampFrom * 1e-6;
                    double endTimestamp = cycle.Phases[InfoPhase.enPhase.ApplyCompound].TimestampTo * 1e-6;

                    using (applyPhaseSeries.SuspendUpdates())
                    {
                        applyPhaseSeries.Append(beginTimestamp, 1);
                        applyPhaseSeries.Append(endTimestamp, 1);
                        // The closing -1 point sits one microsecond after the end, so its X stays
                        // strictly above the end point. For example, 10,000,000 to 40,000,000 µs
                        // gives (10,1), (40,1) and (40.000001,-1).
                        applyPhaseSeries.Append(endTimestamp + 0.000001, -1);
                    }
                }

                if (cycle.Phases.ContainsKey(InfoPhase.enPhase.WashIn))
                {
                    double beginTimestamp = cycle.Phases[InfoPhase.enPhase.WashIn].TimestampFrom * 1e-6;
                    double endTimestamp = cycle.Phases[InfoPhase.enPhase.WashIn].TimestampTo * 1e-6;

                    using (washInPhaseSeries.SuspendUpdates())
                    {
                        washInPhaseSeries.Append(beginTimestamp, 1);
                        washInPhaseSeries.Append(endTimestamp, 1);
                        washInPhaseSeries.Append(endTimestamp + 0.000001, -1);
                    }
                }

                if (cycle.Phases.ContainsKey(InfoPhase.enPhase.Measurement))
                {
                    double beginTimestamp = cycle.Phases[InfoPhase.enPhase.Measurement].TimestampFrom * 1e-6;
                    double endTimestamp = cycle.Phases[InfoPhase.enPhase.Measurement].TimestampTo * 1e-6;

                    using (measurementPhaseSeries.SuspendUpdates())
                    {
                        measurementPhaseSeries.Append(beginTimestamp, 1);
                        measurementPhaseSeries.Append(endTimestamp, 1);
                        measurementPhaseSeries.Append(endTimestamp + 0.000001, -1);
                    }
                }
            }
        }
    }
}
