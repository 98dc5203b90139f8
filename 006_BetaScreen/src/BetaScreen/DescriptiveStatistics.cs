/*
 * Accumulates numbers and keeps mean, minimum, maximum and a running sum of squared deviations
 * current on each Add using Welford's online method, so the getters never walk the data. Count
 * comes from the stored list, GetDataBase hands out a copy of that list, and Reset puts every
 * statistic back to NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BetaScreen
{
    public class DescriptiveStatistics
    {
        double _mean;
        /// <summary>
        /// Holds the sum of squared deviations from the mean, not the variance itself;
        /// SampleVariance and StandardDeviation divide it by Count - 1.
        /// </summary>
        double _variance;
        /// <summary>
        /// Holds only the newest value's distance from the previous mean during an update; it is
        /// not a running total.
        /// </summary>
        double _diffRollSum;
        double _minimum;
        double _maximum;

        #region getters

        public int Count { get { return _data.Count; } }

        public double Mean { get { return _mean; } }

        public double SampleVariance
        {
            get
            {
                // With fewer than two values the Count - 1 divisor would be zero or negative, so
                // NaN is returned instead.
                if (Count < 2)
                {
                    return Double.NaN;
                }
                return _variance / (Count - 1);
            }
        }

        public double StandardDeviation
        {
            get
            {
                if (Count < 2)
                {
                    return Double.NaN;
                }
                return Math.Sqrt((_variance / (Count - 1)));
            }
        }

        public double Minimum { get { return _minimum; } }

        public double Maximum { get { return _maximum; } }

        #endregion

        List<double> _data = new List<double>();

        public DescriptiveStatistics()
        {
            InitValues();
        }

        public void Reset()
        {
            InitValues();
        }

        private void InitValues()
        {
            _data.Clear();
            // NaN marks "no data yet" for every statistic until the first Add seeds them.
            _mean = Double.NaN;
            _variance = Double.NaN;
            _diffRollSum = Double.NaN;
            _minimum = Double.NaN;
            _maximum = Double.NaN;
        }

        /// <summary>
        /// Adds the range of values to the data set.
        /// </summary>
        /// <param name="data">The range of values to add to the data set.</param>
        public void Add(IEnumerable<int> data)
        {
            // Count() enumerates the source, so a lazy sequence can be walked up to three times
            // here; the one-item branch gives the same result as the loop.
            if (data.Count() == 0)
            {
                return;
            } 
            else if (data.Count() == 1)
            {
                this.Add((double)data.FirstOrDefault());
            }
            else 
            {
                foreach (int value in data)
                {
                    this.Add((double)value);
                }
            }            
        }

        /// <summary>
        /// Adds the specified value to the data set.
        /// </summary>
        /// <param name="value">The value to add.</param>
        public void Add(double value)
        {
            _data.Add(value);

            // The first value seeds every statistic directly, with zero spread.
            if (Count == 1)
            {
                _mean = value;
                _diffRollSum = value;
                _variance = 0;
                _minimum = value;
                _maximum = value;
                return;
            }
            // For 2 then 4: diff = 2, mean = 2 + 2/2 = 3, sum = 0 + 2*(4 - 3) = 2, so
            // SampleVariance = 2/1 = 2 and StandardDeviation = √2.
            _diffRollSum = value - _mean;
            _mean = _mean + _diffRollSum / Count;
            _variance = _variance + _diffRollSum * (value - _mean); 

            if (value > _maximum) {
                _maximum = value;
            }
            if (value < _minimum)
            {
                _minimum = value;
            }
        }

        public List<double> GetDataBase()
        {
            return new List<double>(_data);
        }
    }
}
