/*
 * Combines the per-channel temperature controls into one chart model for binding. It keeps a
 * dictionary keyed by channel ID, padded with empty controls so IDs 0–3 always exist, and exposes
 * series, visibility flags and connection state, either for one focused channel or for all of them
 * (-1). When any channel's series changes, or the focus or the visible interval changes, it
 * recomputes the X range as a sliding window ending at the newest timestamp, then the Y range from
 * each channel's recent minimum and maximum. Connection and hardware flag changes from a channel
 * are relayed as change notifications for the combined properties. Initialize replaces the channel
 * set and unsubscribes from the old one before subscribing to the new one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;
using WpfTools.MVVM;

namespace BetaScreen.TemperatureControl
{
    /// <summary>
    /// View Model containing all necessary data to display the temperature values
    /// </summary>
    public class TemperatureControlsViewModel : ViewModelBase
    {
        #region Member variables

        /// <summary>
        /// Lower Y bound used by RecalculateYVisibleRange only when the channel dictionary is
        /// empty.
        /// </summary>
        private const double TempBorderBottom = 20.0;

        /// <summary>
        /// Upper Y bound for the empty case; it is also the top of the initial Y range.
        /// </summary>
        private const double TempBorderTop = 45.0;

        /// <summary>
        /// -1 means all channels. Any other value must be a key in _tempCtrlSystems, because
        /// several getters index the dictionary directly and would throw KeyNotFoundException for
        /// an unknown ID.
        /// </summary>
        private int _focusedChannelID = -1;

        /// <summary>
        /// Keyed by channel ID; Initialize always fills IDs 0–3, so lookups of those keys succeed.
        /// </summary>
        private Dictionary<int, TemperatureControl> _tempCtrlSystems = new Dictionary<int, TemperatureControl>();

        #endregion

        #region Properties that can be bound in the XAML


#region SciChart-Related Properties.

        /// <summary>
        /// Label provider used for the X Axis.
        /// </summary>
        public ILabelProvider XAxisLabelProvider
        {
            get => _xAxisLabelProvider;
            set
            {
                // Reference comparison, so the notification is skipped only when the same instance
                // is assigned again.
                if (_xAxisLabelProvider == value) return;
                _xAxisLabelProvider = value;
                OnChanged(nameof(XAxisLabelProvider));
            }
        }

        private ILabelProvider _xAxisLabelProvider = new TimeAxisLabelFormatter();


        /// <summary>
        /// The description for the X Axis, used in the user interface.
        /// </summary>
        public string XAxisDescription
        {
            get => _xAxisDescription;
            set
            {
                if (_xAxisDescription == value) return;
                _xAxisDescription = value;
                OnChanged(nameof(XAxisDescription));
            }
        }

        private string _xAxisDescription = $"Time [hh:mm:ss]";


        /// <summary>
        /// The visible data range of the X Axis.
        /// </summary>
        public IRange XVisibleRange
        {
            get => _xVisibleRange;
            set
            {
                if (_xVisibleRange == value) return;
                _xVisibleRange = value;
                OnChanged(nameof(XVisibleRange));
            }
        }

        /// <summary>
        /// Starting window only; the first recalculation replaces it.
        /// </summary>
        private IRange _xVisibleRange = new DoubleRange(0.0, 3600.0); // 3600 s = 1 h.


        /// <summary>
        /// The amount of data (seconds) that is visible.
        /// </summary>
        public double XVisibleIntervalInSeconds
        {
            get => _xVisibleInterval;
            set
            {
                var oldValue = _xVisibleInterval;
                if (value == oldValue) return;
                _xVisibleInterval = value;
                // X must be recalculated before Y, because RecalculateYVisibleRange reads
                // XVisibleRange.Diff to decide how many recent samples to scan.
                RecalculateXVisibleRange();
                RecalculateYVisibleRange();
                OnChanged(nameof(XVisibleIntervalInSeconds));
            }
        }

        /// <summary>
        /// RecalculateYVisibleRange later passes the rounded X range width to each channel, which
        /// treats it as a count of stored samples.
        /// </summary>
        private double _xVisibleInterval = 5.0; // 5 s.


        /// <summary>
        /// Label provider used for the Y Axis.
        /// </summary>
        public ILabelProvider YAxisLabelProvider
        {
            get => _yAxisLabelProvider;
            set
            {
                if (_yAxisLabelProvider == value) return;
                _yAxisLabelProvider = value;
                OnChanged(nameof(YAxisLabelProvider));
            }
        }

        private ILabelProvider _yAxisLabelProvider = new NumericLabelProvider();


        /// <summary>
        /// The description for the Y Axis, used in the user interface.
        /// </summary>
        public string YAxisDescription
        {
            get => _yAxisDescription;
            set
            {
                if (_yAxisDescription == value) return;
                _yAxisDescription = value;
                OnChanged(nameof(YAxisDescription));
            }
        }

        private string _yAxisDescription = $"Temperature [°C]";


        /// <summary>
        /// The visible data range of the Y Axis.
        /// </summary>
        public IRange YVisibleRange
        {
            get => _yVisibleRange;
            set
            {
                if (_yVisibleRange == value) return;
                _yVisibleRange = value;
                OnChanged(nameof(YVisibleRange));
            }
        }

        /// <summary>
        /// Starting Y range of 30 to 45 °C, kept until the first recalculation.
        /// </summary>
        private IRange _yVisibleRange = new DoubleRange(30.0, TempBorderTop);


        /// <summary>
        /// The temperature series for the given Channel ID (CH0, CH1, CH2 or CH3) or -1 (All channels)
        /// </summary>
        public int FocusedChannelID
        {
            get => _focusedChannelID;
            set
            {
                // No equality guard, so assigning the same ID still recomputes both ranges. Both
                // connection properties depend on the focused channel, so they are re-notified.
                _focusedChannelID = value;
                OnChanged(nameof(IsHardwareWithTemperatureControl));
                OnChanged(nameof(IsConnected));

                // Same X-then-Y order as the interval setter, for the same reason.
                RecalculateXVisibleRange();
                RecalculateYVisibleRange();
            }
        }

        /// <summary>
        /// The array index is the channel number. For example, focus 2 gives {false, false, true,
        /// false}, and -1 shows all four. A new array is built on each read.
        /// </summary>
        public bool[] IsSeriesVisible => new[] {FocusedChannelID == 0 || FocusedChannelID == -1,
                                                FocusedChannelID == 1 || FocusedChannelID == -1,
                                                FocusedChannelID == 2 || FocusedChannelID == -1,
                                                FocusedChannelID == 3 || FocusedChannelID == -1};

        /// <summary>
        /// With -1 a new empty series is returned on every read, so nothing is drawn. Otherwise
        /// this is the focused channel's live series.
        /// </summary>
        public XyyDataSeries<double, double> FocusedTemperatureSeries => FocusedChannelID == -1
            ? new XyyDataSeries<double, double>()
            : _tempCtrlSystems[FocusedChannelID].ViewModel.TemperatureSeries;


        /// <summary>
        /// The combination of all temperature series
        /// </summary>
        public Dictionary<int, XyyDataSeries<double, double>> AllTemperatureSeries
        {
            get
            {
                // Built fresh on each get, so every recalculation that reads it allocates a new
                // dictionary. Entries are keyed by the view model's ID, and Add throws if two
                // controls report the same ID.
                var allTemperatureSeries = new Dictionary<int, XyyDataSeries<double, double>>();

                foreach (var tempCtrl in _tempCtrlSystems.Values)
                {
                    allTemperatureSeries.Add(tempCtrl.ViewModel.ID, tempCtrl.ViewModel.TemperatureSeries);
                }

                return allTemperatureSeries;
            }
        }

        #endregion


        public bool IsHardwareWithTemperatureControl
        {
            get
            {
                // A focused channel reports only its own flag. With -1 the result is true if any
                // channel has the flag.
                if (FocusedChannelID != -1)
                    return _tempCtrlSystems[FocusedChannelID].ViewModel.HardwareWithIntegratedTemperatureControl;

                foreach (var tempCtrlSystem in _tempCtrlSystems.Values)
                {
                    if (tempCtrlSystem.ViewModel.HardwareWithIntegratedTemperatureControl)
                        return true;
                }

                return false;
            }
        }

        public bool IsConnected
        {
            get
            {
                // Same focus rule as IsHardwareWithTemperatureControl, applied to connection
                // state.
                if (FocusedChannelID != -1)
                    return _tempCtrlSystems[FocusedChannelID].ViewModel.IsConnected;

                foreach (var tempCtrlSystem in _tempCtrlSystems.Values)
                {
                    if (tempCtrlSystem.ViewModel.IsConnected)
                        return true;
                }

                return false;
            }
        }

        #endregion

        /// <summary>
        /// Runs Initialize with no controls, so the four placeholder channels exist before the real
        /// hardware is known.
        /// </summary>
        public TemperatureControlsViewModel()
        {
            Initialize(new List<TemperatureControl>());
        }

        #region Initialization

        public void Initialize(List<TemperatureControl> temperatureControls)
        {
            // Detaching from the old controls stops replaced channels from triggering
            // recalculation or notifications on this instance.
            foreach (var tempCtrl in _tempCtrlSystems.Values)
            {
                tempCtrl.ViewModel.TemperatureSeries.DataSeriesChanged -= OnDataSeriesChanged;
                tempCtrl.ViewModel.PropertyChanged -= OnTempCtrlPropertyChanged;
            }
            _tempCtrlSystems.Clear();

            foreach (var tempCtrl in temperatureControls)
            {
                // Dictionary.Add throws ArgumentException if two supplied controls share a
                // Settings.ID.
                _tempCtrlSystems.Add(tempCtrl.Settings.ID, tempCtrl);

                tempCtrl.ViewModel.TemperatureSeries.DataSeriesChanged += OnDataSeriesChanged;
                tempCtrl.ViewModel.PropertyChanged += OnTempCtrlPropertyChanged;
            }

            // Add empty temperature system in case the selected hardware does not support temperature control
            for (var key = 0; key < 4; key++)
            {
                // Fills any gaps among IDs 0–3. For example, hardware supplying only channel 1
                // gets placeholders for 0, 2 and 3. Supplied IDs above 3 are kept as well.
                if (_tempCtrlSystems.ContainsKey(key))
                    continue;

                _tempCtrlSystems.Add(key, new TemperatureControl(new PropertyTemperatureControl(key)));
                // Placeholders subscribe like real channels, so the next Initialize detaches them
                // in the same first loop.
                _tempCtrlSystems[key].ViewModel.TemperatureSeries.DataSeriesChanged += OnDataSeriesChanged;
                _tempCtrlSystems[key].ViewModel.PropertyChanged += OnTempCtrlPropertyChanged;
            }

            // The ranges are not recomputed here. They update on the next series change, focus
            // change or interval change.
            OnChanged(nameof(AllTemperatureSeries));
            OnChanged(nameof(IsConnected));
            OnChanged(nameof(IsHardwareWithTemperatureControl));
        }


        private void OnTempCtrlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties feed the combined flags. Other changes, such as
            // TargetTemperature, are ignored here.
            if (e.PropertyName == nameof(TemperatureControlViewModel.IsConnected) ||
                e.PropertyName == nameof(TemperatureControlViewModel.HardwareWithIntegratedTemperatureControl))
            {
                OnChanged(nameof(AllTemperatureSeries));
                OnChanged(nameof(IsConnected));
                OnChanged(nameof(IsHardwareWithTemperatureControl));
            }
        }

        #endregion


        /// <summary>
        /// Used in offline mode to debug the temperature change.
        /// </summary>
        private void AddTempCtrlValuesOffline()
        {
            // Each channel gets 3600 samples, one per simulated second. The first third ramps
            // linearly from 30 °C to the target; for example, with target 37 at i = 600 the value
            // is 30 + 600·7/1200 = 33.5. After that it oscillates ±1 °C around the target.
            foreach (var tempCtrl in _tempCtrlSystems.Values)
            {
                var startTemp = 30.0;
                var endTemp = tempCtrl.Settings.TargetTemperature;

                const int amountOfValues = 3600;

                // Simulate temperature change
                for (var i = 0; i < amountOfValues; i++)
                {
                    double actualTemp;
                    // amountOfValues / 3 is integer division, giving 1200.
                    if (i < amountOfValues / 3)
                        actualTemp = startTemp + i * (endTemp - startTemp) / (amountOfValues / 3);
                    else
                        actualTemp = endTemp + Math.Sin((double)i / 30);

                    // Timestamps are in microseconds, so AddTemperature's 1e-6 scaling places
                    // sample i at i seconds.
                    tempCtrl.ViewModel.AddTemperature(i * 1000000L, actualTemp);
                }
            }
        }


        /// <summary>
        /// Eventhandler that is raised whenever a data series has changed
        /// </summary>
        private void OnDataSeriesChanged(object sender, DataSeriesChangedEventArgs e)
        {
            // Fires on every append, so each new sample slides both axes. X is recalculated first
            // because Y depends on its width.
            RecalculateXVisibleRange();
            RecalculateYVisibleRange();
        }


        /// <summary>
        /// Calculates the visible min and max x value.
        /// </summary>
        private void RecalculateXVisibleRange()
        {
            // If the newest data still fits in the interval, the window stays at [0, interval].
            // For example, interval 5 and newest X 3 gives [0, 5], while newest X 12 gives [7,
            // 12].
            var min = 0.0;
            var max = XVisibleIntervalInSeconds;

            var largestTime = 0.0;

            foreach (var item in AllTemperatureSeries)
            {
                if (FocusedChannelID != -1 && FocusedChannelID != item.Key)
                    continue;

                if (item.Value.Count > 0)
                {
                    // largestTime keeps the maximum across scanned series, so with -1 the window
                    // ends at the newest sample of any channel.
                    largestTime = Math.Max(largestTime, (double)item.Value.XMax);
                    if (largestTime > XVisibleIntervalInSeconds)
                    {
                        min = largestTime - XVisibleIntervalInSeconds;
                        max = largestTime;
                    }
                }

                // Once the focused channel has been handled, no other entry matters.
                if (FocusedChannelID == item.Key) // 'FocusedChannelID' should be now 'item.Key'
                    break;
            }

            // A new DoubleRange instance always fails the setter's reference check, so every call
            // raises a notification.
            XVisibleRange = new DoubleRange(min, max);
        }


        /// <summary>
        /// Calculates the visible min and max y value.
        /// </summary>
        private void RecalculateYVisibleRange()
        {
            // Extreme starting values, so the first channel's result replaces them.
            double smallest = double.MaxValue;
            double largest = double.MinValue;

            // check if we already have temperature systems
            if (_tempCtrlSystems.Count > 0)
            {
                foreach (var pair in _tempCtrlSystems)
                {
                    if (FocusedChannelID != -1 && FocusedChannelID != pair.Key)
                        continue;

                    // The rounded window width becomes a sample count. For example, range [7, 12]
                    // gives 5, so each channel scans its last 5 stored temperatures, or all of
                    // them if fewer are stored. Each channel's target temperature is always
                    // included in its min and max.
                    var seconds = Math.Round((double)XVisibleRange.Diff, MidpointRounding.AwayFromZero);
                    pair.Value.ViewModel.GetMinAndMaxTemperatures(out var curSmallest, out var curLargest, seconds);

                    smallest = Math.Min(smallest, curSmallest);
                    largest = Math.Max(largest, curLargest);

                    if (FocusedChannelID == pair.Key) // 'FocusedChannelID' should be now 'pair.Key'
                        break;
                }
            }
            else
            {
                smallest = TempBorderBottom;
                largest = TempBorderTop;
            }

            // Adds 0.5 °C of padding on each side. For example, min 36.2 and max 37.4 give [35.7,
            // 37.9].
            YVisibleRange = new DoubleRange(smallest - 0.5, largest + 0.5);
        }
    }
}
