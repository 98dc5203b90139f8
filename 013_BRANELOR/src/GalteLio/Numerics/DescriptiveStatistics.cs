using System;
using System.Collections.Generic;
using System.Linq;

namespace GalteLio.Numerics;

/// <summary>
/// Calculates descriptive statistics of an input series.
/// </summary>
/// <remarks>
/// Uses the very efficient online algorithm provided by Knuth - no need to store the data somewhere.
/// See http://en.wikipedia.org/wiki/Algorithms_for_calculating_variance#On-line_algorithm
/// </remarks>
public class DescriptiveStatistics
{
    /// <summary>
    /// variance stores the running sum of squared deviations, not the variance itself; the getters
    /// divide it by n - 1 when read.
    /// </summary>
    private ulong n;
    private double mean;
    private double variance;
    private double delta;
    private double minimum;
    private double maximum;

    /// <summary>
    /// The number of available data points
    /// </summary>
    public ulong Count
    {
        get { return n; }
    }

    /// <summary>
    /// Sample mean
    /// </summary>
    public double Mean
    {
        get { return mean; }
    }

    /// <summary>
    /// Unbiased sample variance. 
    /// Without enough data, the value NaN will be returned.
    /// </summary>
    public double SampleVariance
    {
        get
        {
            // At least two points are needed for the n - 1 divisor, so fewer points give NaN.
            if (n < 2)
            {
                return double.NaN;
            }
            else
            {
                // Example: values 2, 4, 6 give mean 4, a squared-deviation sum of 8, and a sample
                // variance of 8 / 2 = 4.
                return variance / (n - 1);
            }
        }
    }

    /// <summary>
    /// Sample standard deviation, square root of the sample variance. 
    /// Without enough data, the value NaN will be returned.
    /// </summary>
    public double StandardDeviation
    {
        get
        {
            if (n < 2)
            {
                return double.NaN;
            }
            else
            {
                return Math.Sqrt(variance / (n - 1));
            }
           
        }
    }

    /// <summary>
    /// The minimum value of the analysed time series
    /// </summary>
    public double Minimum
    {
        get { return minimum; }
    }

    /// <summary>
    /// The maximum value of the analysed time series
    /// </summary>
    public double Maximum
    {
        get { return maximum; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public DescriptiveStatistics()
    {
        Init();
    }

    /// <summary>
    /// Resets the analysis class to the same state as after creation.
    /// </summary>
    public void Reset()
    {
        Init();
    }

    /// <summary>
    /// Initializes the analysis class to the same state as after creation.
    /// </summary>
    private void Init()
    {
        n = 0;
        // NaN marks "no data yet": Mean, Minimum and Maximum stay NaN until the first value is
        // added.
        mean = double.NaN;
        variance = double.NaN;
        delta = double.NaN;
        minimum = double.NaN;
        maximum = double.NaN;
    }

    /// <summary>
    /// Adds the data to the analysis.
    /// </summary>
    /// <param name="data">The data the should be included in the analysis. Will be cast to a <see cref="double"/>.</param>
    /// <remarks>
    /// The passed sequence of data is unpacked to provide better rounding in a small number of data points.
    /// </remarks>
    public void Add(IEnumerable<int> data)
    {
        // Count() enumerates the sequence and the loop enumerates it again, so the source must
        // yield the same values on every pass.
        if (data.Count() == 0)
        {
            return;
        }
        else if (data.Count() == 1)
        {
            Add((double)data.FirstOrDefault());
        }
        else
        {
            foreach (int currDataPoint in data)
            {
                Add((double)currDataPoint);
            }
        }
    }

    /// <summary>
    /// Adds the value to the analysis.
    /// </summary>
    /// <param name="value">The value to add to the analysis.</param>
    public void Add(double value)
    {
        switch (n)
        {
            // The first value seeds mean, minimum and maximum directly. Comparisons against the
            // initial NaN are always false, so without this case min and max would never be set.
            case 0:
                n = 1;
                mean = value;
                delta = value;
                variance = 0;
                minimum = value;
                maximum = value;
                break;

            default:
                n++;
                // delta is taken against the old mean and the next factor against the new one.
                // Example: with mean 2 after one value, adding 4 gives delta 2, mean 3, and the
                // sum grows by 2 * 1 = 2.
                delta = value - mean;
                mean += delta / n;
                variance += delta * (value - mean);
                if (value > maximum)
                {
                    maximum = value;
                }

                if (value < minimum)
                {
                    minimum = value;
                }

                break;
        }
    }
}
