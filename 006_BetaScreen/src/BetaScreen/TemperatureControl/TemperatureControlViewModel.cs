using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
using WpfTools.MVVM;

namespace BetaScreen.TemperatureControl
{
    /// <summary>
    /// A View Model that provides all necessary data model to set up the solution
    /// </summary>
    public class TemperatureControlViewModel : ViewModelBase
    {
        #region Properties that can be bound in the XAML

        private readonly PropertyTemperatureControl _tempCtrlSettings;

        public int ID => _tempCtrlSettings.ID;


        private List<double> _temperatureList = new List<double>();

        private const int MaxEntries = 3600;


        #region Connection Properties

        private bool _hardwareWithIntegratedTemperatureControl;
        public bool HardwareWithIntegratedTemperatureControl
        {
            get => _hardwareWithIntegratedTemperatureControl;
            set
            {
                _hardwareWithIntegratedTemperatureControl = value;
                OnChanged(nameof(HardwareWithIntegratedTemperatureControl));
            }
        }


        private bool _isConnected;
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                OnChanged(nameof(IsConnected));
            }
        }


        public double TargetTemperature
        {
            get => _tempCtrlSettings.TargetTemperature;
            set
            {
                _tempCtrlSettings.TargetTemperature = value;
                OnChanged(nameof(TargetTemperature));
            }
        }
        #endregion


        #region SciChart Data Series - Used to Bind data to the chart

        private readonly XyyDataSeries<double, double> _temperatureSeries;
        public XyyDataSeries<double, double> TemperatureSeries => _temperatureSeries;

        #endregion


        #endregion

        #region Constructor

        public TemperatureControlViewModel(PropertyTemperatureControl settings)
        {
            // settings must not be null, or subscribing to its event on the next line throws.
            _tempCtrlSettings = settings;
            settings.EvtTemperatureChanged += OnTemperatureChanged;

            HardwareWithIntegratedTemperatureControl = false;
            IsConnected = false;

            _temperatureSeries = new XyyDataSeries<double, double>();
            // The series keeps at most 3600 points and drops the oldest first, the same limit
            // _temperatureList is trimmed to.
            _temperatureSeries.FifoCapacity = MaxEntries;
        }

        #endregion


        /// <summary>
        /// Eventhandler that is executed whenever the user changes the target temperature.
        /// It sets the new target temperature for all existing points to avoid a confusing curve.
        /// </summary>
        private void OnTemperatureChanged(PropertyTemperatureControl.TargetTemperatureChangedEventArgs e)
        {
            // Suspending updates makes the chart redraw once after the loop rather than once per
            // point.
            using (_temperatureSeries.SuspendUpdates()) // freeze graph update
            {
                for (var i = 0; i < _temperatureSeries.Count; i++)
                {
                    // just update the y value
                    _temperatureSeries.YValues[i] = e.Temperature;
                }
            }// unfreeze graph update
        }


        /// <summary>
        /// Adds temperature data to the graph.
        /// Expects time stamp to be provided in microseconds.
        /// </summary>
        public void AddTemperature(long timeStamp, double actualTemperature)
        {
            using (_temperatureSeries.SuspendUpdates()) // freeze graph update
            {
                // add actual data to the graph
                _temperatureSeries.Append(timeStamp * 1e-6, _tempCtrlSettings.TargetTemperature, actualTemperature);
            }// unfreeze graph update

            // add actual data to the temperature list and remove old values
            lock (_temperatureList)
            {
                _temperatureList.Add(actualTemperature);
                // Keeps the last 3600 readings so the list covers the same points as the chart
                // series.
                while (_temperatureList.Count > MaxEntries)
                    _temperatureList.RemoveAt(0);
            }
        }


        /// <summary>
        /// Clears the chart and the underlying data model.
        /// </summary>
        public void ClearTemperatureSequence()
        {
            using (_temperatureSeries.SuspendUpdates()) // freeze graph update
            {
                _temperatureSeries.Clear();
            }// unfreeze graph update

            lock (_temperatureList)
            {
                _temperatureList.Clear();
            }
        }


        /// <summary>
        /// Used to calculate the yMin and yMax value for the chart.
        /// </summary>
        public void GetMinAndMaxTemperatures(out double min, out double max, double intervalInSeconds)
        {
            // Starting from the target keeps the target line inside the Y range. This is also the
            // result when there are no readings.
            min = _tempCtrlSettings.TargetTemperature;
            max = _tempCtrlSettings.TargetTemperature;

            lock (_temperatureList)
            {
                if (_temperatureList.Count > 0)
                {
                    // intervalInSeconds is used as a count of the latest readings. When it is at
                    // least the count, all readings are scanned.
                    if (intervalInSeconds < _temperatureList.Count)
                    {
                        // Rounding cannot exceed the count here, e.g. 9.5 with 10 readings gives
                        // 10. Zero or a negative value scans nothing, leaving min and max at the
                        // target.
                        var amountOfValues = (int)Math.Round(intervalInSeconds, MidpointRounding.AwayFromZero);
                        for (var i = 0; i < amountOfValues; i++)
                        {
                            var curTemperature = _temperatureList[_temperatureList.Count - 1 - i];
                            min = Math.Min(min, curTemperature);
                            max = Math.Max(max, curTemperature);
                        }
                    }
                    else
                    {
                        min = Math.Min(min, _temperatureList.Min());
                        max = Math.Max(max, _temperatureList.Max());
                    }
                }
            }
        }
    }
}
