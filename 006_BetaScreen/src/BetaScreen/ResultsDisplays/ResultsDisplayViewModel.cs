using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace BetaScreen.ResultsDisplays
{
    /// <summary>
    /// View model for one chart in a grid: a mean line, a standard-deviation band and a scatter of
    /// all samples. It also holds the axis settings and the grid position.
    /// </summary>
    public class ResultsDisplayViewModel : ViewModelBase
    {
        #region Fields

        string _label;                                                          // Description label for the plot visual.
        int _rowIndexSingleDisplay;                                             // Index of the row positioning the chart in the parent grid.
        int _columnIndexSingleDisplay;                                          // Index of the column positioning the chart in the parent grid.
        int _columnSpanSingleDisplay = 1;                                       // Number of columns the chart covers in the grid.
        int _rowSpanSingleDisplay = 1;                                          // Number of rows the chart covers in the grid.
        ILabelProvider _labelProviderX = new NumericLabelProvider();            // Labels for the x-axis.
        string _xAxisDescription = "";                                          // Label for the x-axis.
        /// <summary>
        /// Default visible ranges are 0 to 10 on x and 0 to 1 on y, until a caller replaces them.
        /// </summary>
        IRange _visibleRangeX = new DoubleRange(0.0, 10.0);                     // Visible part of the x-axis.
        ILabelProvider _labelProviderY = new NumericLabelProvider();            // Labels for the y-axis.
        string _yAxisDescription = "[]";                                        // Label for the y-axis.
        IRange _visibleRangeY = new DoubleRange(0.0, 1.0);                      // Visible part of the y-axis.

        #endregion

        #region Public properties

        public int ID { get; }                                                  // Unique index of the display (mostly used for sorting).
        public string Label                                                     // Description label for the plot visual in the parent result display.
        {
            get { return _label; }
            set { _label = value; OnChanged(); }
        }
        
        /// Properties used per display to locate the charts in their parent grid and easily access the equivalent measurement index. 
        /// (This might be omitted, if it turns out not to be useful.)
        #region Grid index properties
        
        public int RowIndexSingleDisplay                                        // Index of the row positioning the chart in the parent grid.
        {
            get { return _rowIndexSingleDisplay; }
            private set { _rowIndexSingleDisplay = value; OnChanged(); }
        }
        /// <summary>
        /// Row and column have private setters and are fixed by the constructor. The spans can be
        /// changed later.
        /// </summary>
        public int ColumnIndexSingleDisplay                                     // Index of the column positioning the chart in the parent grid.
        {
            get { return _columnIndexSingleDisplay; }
            private set { _columnIndexSingleDisplay = value; OnChanged(); }
        }
        public int ColumnSpanSingleDisplay                                      // Number of columns the chart covers in the grid.
        {   
            get { return _columnSpanSingleDisplay; } 
            set { _columnSpanSingleDisplay = value; OnChanged(); }
        }
        
        public int RowSpanSingleDisplay      // Number of rows the chart covers in the grid.
        { 
            get { return _rowSpanSingleDisplay; } 
            set { _rowSpanSingleDisplay = value; OnChanged(); } 
        }
        #endregion

        #region Properties used for chart display and styling, can be accessed from code or xaml.
        public ILabelProvider XAxisLabelProvider
        {
            get { return _labelProviderX; }
            // Label providers and ranges are interface types, so != compares references. A new but
            // equal object still raises the change.
            set { if (_labelProviderX !=value) { _labelProviderX = value; OnChanged(); } } 
        }
        public string XAxisDescription 
        { 
            get { return _xAxisDescription; }
            set { if (_xAxisDescription != value) { _xAxisDescription = value; OnChanged();} }
        }
        public IRange XVisibleRange 
        { 
            get { return _visibleRangeX; }
            set { if (_visibleRangeX != value) { _visibleRangeX = value; OnChanged();} }
        }
        public ILabelProvider YAxisLabelProvider
        {
            get { return _labelProviderY; }
            set { if (_labelProviderY != value) { _labelProviderY = value; OnChanged(); } }
        }
        public string YAxisDescription 
        { 
            get { return _yAxisDescription; }
            set { if (_yAxisDescription != value) { _yAxisDescription = value; OnChanged(); } } 
        }
        public IRange YVisibleRange 
        { 
            get { return _visibleRangeY; }
            set { if (_visibleRangeY != value) { _visibleRangeY = value; OnChanged();} } 
        }
        #endregion

        #region Data-series for line with mean values per measurement:
        /// <summary>
        /// The three series are readonly and created once in the constructor. Bindings keep the
        /// same instances, so data changes go through Clear and Append.
        /// </summary>
        public XyDataSeries<double, double> ResultSeries => _resultSeries;
        public bool ResultSeriesVisible 
        { 
            get { return bResultSeriesVisible; }
            set { bResultSeriesVisible = value; OnChanged(); } 
        }
        #endregion

        #region Data-series for standard deviation area:
        public XyDataSeries<double, double> StdDevSeries => _stdDevSeries;
        public bool StdDevVisible
        {
            get { return bStdDevVisible; }
            set { bStdDevVisible = value; OnChanged(); }
        }
        #endregion

        #region Data-series for scatter-points with all measurements
        public XyDataSeries<double, double> SampleScatterSeries => _sampleScatterSeries;
        public bool SampleScatterSeriesVisible
        {
            get { return bSampleScatterSeriesVisible; }
            private set { bSampleScatterSeriesVisible = value; OnChanged(); }
        }
        #endregion

        #endregion

        #region Private fields
        private readonly XyDataSeries<double, double> _resultSeries;            // Line or bar series with results to display (one data-point per day).
        private readonly XyDataSeries<double, double> _stdDevSeries;            // A band showing mean +/- one standard deviation.
        private readonly XyDataSeries<double, double> _sampleScatterSeries;     // Dataseries for scatter points showing all measurements.
        #endregion

        #region Private properties used in display logic
        private bool bResultSeriesVisible;                                      // Visibility of the result series.
        private bool bStdDevVisible = false;
        private bool bSampleScatterSeriesVisible = false;
        #endregion

        #region (Empty) Constructors:
        #pragma warning disable CS1572
        /// <summary>
        /// The parameterless form uses ID -1, an empty label and cell 0,0.
        /// </summary>
        public ResultsDisplayViewModel() : this(-1, "", 0,0) { }
  
        /// <summary>
        /// Column comes before row here, as in the explicit constructor.
        /// </summary>
        public ResultsDisplayViewModel(int id, int columnIndex, int rowIndex) : this(id, "", columnIndex, rowIndex) { }
        #pragma warning restore CS1572
        #endregion

        #region Explicit Constructor
        public ResultsDisplayViewModel(int id, string label, int columnIndex, int rowIndex)
        {
            ID = id;
            Label = label;
            ColumnIndexSingleDisplay = columnIndex;
            RowIndexSingleDisplay = rowIndex;

            _resultSeries = new XyDataSeries<double, double>();
            ResultSeriesVisible = false;

            _stdDevSeries = new XyDataSeries<double, double>();
            StdDevVisible = false;

            _sampleScatterSeries = new XyDataSeries<double, double>();
            SampleScatterSeriesVisible = false;
        }
        #endregion

        #region Public Methods


        /// <summary>
        /// Clear data-series.
        /// </summary>
        public void ClearDisplay()
        {
            // SuspendUpdates batches the clear so the chart redraws once per series. Visibility
            // flags are left as they are.
            using (ResultSeries.SuspendUpdates())
            {
                ResultSeries.Clear();
            }
            using (StdDevSeries.SuspendUpdates())
            {
                StdDevSeries.Clear();
            }
            using (SampleScatterSeries.SuspendUpdates())
            {
                SampleScatterSeries.Clear();
            }
        }

        /// <summary>
        /// Renders the results to the line graph in the chart. 
        /// </summary>
        /// <param name="valuesPerMeasurement"></param>
        /// <param name="conversionFactor"></param>
        /// <param name="shiftZeroBasedIndexToOne"></param>
        public void SetResults(Dictionary<int, int> valuesPerMeasurement, double conversionFactor, bool shiftZeroBasedIndexToOne = false)
        {
            // Copies the int values into doubles so the double overload does the rendering.
            Dictionary<int, double> values = new Dictionary<int, double>();
            foreach (KeyValuePair<int, int> kv in valuesPerMeasurement)
            {
                values.Add(kv.Key, kv.Value);
            }
            SetResults(values, conversionFactor, shiftZeroBasedIndexToOne);
        }

        /// <summary>
        /// Renders the results to the line graph in the chart. This overload is not currently up to date.
        /// </summary>
        /// <param name="valuesPerMeasurement"></param>
        /// <param name="conversionFactor"></param>
        /// <param name="shiftZeroBasedIndexToOne"></param>
        public void SetResults(Dictionary<int, double> valuesPerMeasurement, double conversionFactor, bool shiftZeroBasedIndexToOne = false)
        {
            // A shift of 1 maps measurement key 0 to x = 1.
            int iXAxisShift;
            if (shiftZeroBasedIndexToOne) { iXAxisShift = 1; }
            else { iXAxisShift = 0; }

            // Ensure no data is left before proceeding.
            StdDevVisible = false;
            // The band and scatter belong to the statistics overload. They are cleared and hidden
            // so stale points do not remain next to the new line.
            SampleScatterSeriesVisible = false;
            using (StdDevSeries.SuspendUpdates())
            {
                StdDevSeries.Clear();
            }
            using (SampleScatterSeries.SuspendUpdates())
            {
                SampleScatterSeries.Clear();
            }
            // Refresh and display
            using (ResultSeries.SuspendUpdates())
            {
                ResultSeries.Clear();
                // Each point is (key + shift, value * conversionFactor). With key 2, value 8,
                // factor 0.5 and the shift on, the point is (3, 4).
                foreach (var dp in valuesPerMeasurement) { ResultSeries.Append((int)(dp.Key + iXAxisShift), dp.Value * conversionFactor); }
            }
            ResultSeriesVisible = true;
        }

        /// <summary>
        /// Renders the results to the line graph in the chart.
        /// </summary>
        /// <param name="valuesPerMeasurement"></param>
        /// <param name="conversionFactor"></param>
        /// <param name="shiftZeroBasedIndexToOne"></param>
        public void SetResults(Dictionary<int, DescriptiveStatistics> valuesPerMeasurement, double conversionFactor, bool shiftZeroBasedIndexToOne = false)
        {
            // With the shift on, key 0 is drawn at x = 1.
            int iXAxisShift;
            if (shiftZeroBasedIndexToOne) { iXAxisShift = 1; }
            else { iXAxisShift = 0; }

            // Mean results
            using (ResultSeries.SuspendUpdates())
            {
                ResultSeries.Clear();
                foreach (var dp in valuesPerMeasurement) 
                {
                    int x = dp.Key + iXAxisShift;
                    double y = dp.Value.Mean * conversionFactor;
                    ResultSeries.Append(x, y);
                }
            }

            // Std Dev results
            using (StdDevSeries.SuspendUpdates())
            {
                StdDevSeries.Clear();
                foreach (var dp in valuesPerMeasurement)
                {
                    int x = dp.Key + iXAxisShift;
                    double y1 = (dp.Value.Mean + dp.Value.StandardDeviation) * conversionFactor;
                    double y2 = (dp.Value.Mean - dp.Value.StandardDeviation) * conversionFactor;
                    // A NaN point between measurements breaks the band into separate vertical
                    // segments. For example, 10±2 at x=1 and 12±1 at x=2 give
                    // (1,12),(1,8),(2,NaN),(2,13),(2,11).
                    if (StdDevSeries.Count > 0) { StdDevSeries.Append(x, Double.NaN); }
                    StdDevSeries.Append(x: x, y: y1);
                    StdDevSeries.Append(x: x, y: y2);
                }
            }

            // Scatter Points
            using (SampleScatterSeries.SuspendUpdates())
            {
                SampleScatterSeries.Clear();
                foreach (var dp in valuesPerMeasurement) 
                {
                    // Append takes paired lists, so Count x values are built to match the samples.
                    // With shift false, all samples of a measurement share one x.
                    List <double> x = FlankCreateXCoords(dp.Key+iXAxisShift, dp.Value.Count, shift: false);
                    List <double> y = dp.Value.GetDataBase().ConvertAll(v => v*conversionFactor);
                    SampleScatterSeries.Append(x, y);
                }
            }

            // switch both to visible.
            ResultSeriesVisible = true;
            StdDevVisible = true; 
            // The setter is private, so only the SetResults overloads switch the scatter on or
            // off.
            SampleScatterSeriesVisible = true;
        }

        #endregion

        #region (Private) Helper functions:
        /// <summary>
        /// Create x-values per day that will show all measurement samples as a 'flank' around the mean shown in the line graph.
        /// If shift is set, the samples are spread evenly over a width of xShift * flankLength centred on xValue,
        /// otherwise all samples share xValue. A single sample is always placed at xValue.
        /// </summary>
        /// <param name="xValue"></param>
        /// <param name="sampleSetSize"></param>
        /// <param name="shift"></param>
        /// <param name="xShift"></param>
        /// <param name="flankLength"></param>
        /// <returns></returns>
        private List<double> FlankCreateXCoords(double xValue, int sampleSetSize, bool shift, double xShift = 1.0, double flankLength = 0.1)
        {
            // A zero or negative count gives an empty list. A count of one returns xValue, which
            // avoids dividing by sampleSetSize - 1 = 0.
            var xValues = new List<double>();
            if (sampleSetSize <= 1)
            {
                if (sampleSetSize > 0) { xValues.Add(xValue); }
                return xValues;
            }
            for (int i = 0; i < sampleSetSize; i++)
            {
                // With shift on, xValue 3, five samples and the defaults, the width is 0.1. The
                // points are 2.95, 2.975, 3.0, 3.025 and 3.05.
                double yy = xShift * flankLength;
                double y0 = xValue - yy * 0.5;
                double y = y0 + i * yy / (sampleSetSize - 1);
                if (shift) { xValues.Add(y); } else { xValues.Add(xValue); }
            }
            return xValues;
        }
        #endregion
    }
}
