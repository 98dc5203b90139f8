using System;
using System.Collections.Generic;
using Branelor.DeviceTools;
using BranelorDisplayControls.Common;
using GalteLio.Parameter;

namespace CommonInstruments.CommonSweepAnalyzer
{
    /// <summary>
    /// The values of the regions of interest of one channel in one sweep: amplitudes in µV, times in µs after the
    /// sweep start, slopes in µV/s; with two ROIs the paired pulse values are the ratio ROI 2 / ROI 1.
    /// </summary>
    public static class SweepRoiValues
    {
        /// <summary>
        /// The order must match the PairedPulse members of the enum. The ratio for entry i is
        /// stored under PairedPulseMinimum + i, so reordering either side mismatches the ratios.
        /// </summary>
        private static readonly EnSweepAnalyzerParameter[] SingleParameters =
        {
            EnSweepAnalyzerParameter.Minimum, EnSweepAnalyzerParameter.Maximum, EnSweepAnalyzerParameter.PeakPeak,
            EnSweepAnalyzerParameter.TimeMinimum, EnSweepAnalyzerParameter.TimeMaximum, EnSweepAnalyzerParameter.Slope,
            EnSweepAnalyzerParameter.Slope1090, EnSweepAnalyzerParameter.Slope2080, EnSweepAnalyzerParameter.Slope3070
        };

        /// <summary>
        /// Conversion factor of a stream's samples in µV per step (its unit info gives pV per step); 1 without unit info.
        /// </summary>
        public static double MicroVoltsPerStep(PhysicalUnitInfoHandler unitInfo)
        {
            // For example, a factor of 1,000,000 pV per step gives 1 µV per step. Streams without
            // unit info keep raw steps.
            return unitInfo != null ? (double)(unitInfo.GetConversionFactor() / 1000000) : 1.0;
        }

        /// <summary>
        /// Values of each ROI of a channel's sweep, and the paired pulse ratios (in the second ROI's values) when there are two ROIs.
        /// </summary>
        /// <param name="sweep">samples of the sweep (ADC steps)</param>
        /// <param name="tickInNanoSeconds">sample interval</param>
        /// <param name="microVoltsPerStep">conversion factor of the samples</param>
        /// <param name="rois">regions of interest (ns after the sweep start)</param>
        public static List<Dictionary<EnSweepAnalyzerParameter, double>> Compute(int[] sweep, long tickInNanoSeconds, double microVoltsPerStep, IList<Roi> rois)
        {
            var result = new List<Dictionary<EnSweepAnalyzerParameter, double>>();
            foreach (Roi roi in rois)
            {
                result.Add(ComputeRoi(sweep, tickInNanoSeconds, microVoltsPerStep, roi));
            }

            // Ratios are computed only for exactly two ROIs that both lie inside the sweep. They
            // are written into the second ROI's dictionary, and a zero first value yields NaN.
            if (result.Count == 2 && result[0].Count > 0 && result[1].Count > 0)
            {
                for (int i = 0; i < SingleParameters.Length; i++)
                {
                    double first = result[0][SingleParameters[i]];
                    result[1][(EnSweepAnalyzerParameter)((int)EnSweepAnalyzerParameter.PairedPulseMinimum + i)] = first != 0 ? result[1][SingleParameters[i]] / first : double.NaN;
                }
            }

            return result;
        }

        private static Dictionary<EnSweepAnalyzerParameter, double> ComputeRoi(int[] sweep, long tick, double factor, Roi roi)
        {
            // The ns offsets become sample indices by truncating division, clamped to the sweep.
            // For example, tick 50,000 ns with an ROI of 10,000,000 to 20,000,000 ns covers
            // samples 200 to 400.
            int first = (int)Math.Max(0, roi.Start / tick);
            int last = (int)Math.Min(sweep.Length - 1, roi.End / tick);
            var values = new Dictionary<EnSweepAnalyzerParameter, double>();
            // An ROI that lies entirely after the sweep, or ends before it starts, yields an empty
            // dictionary.
            if (last < first)
            {
                return values;
            }

            int indexMin = first;
            int indexMax = first;
            for (int i = first; i <= last; i++)
            {
                // Strict comparisons keep the earliest sample of a repeated extreme.
                if (sweep[i] < sweep[indexMin]) indexMin = i;
                if (sweep[i] > sweep[indexMax]) indexMax = i;
            }

            double min = sweep[indexMin] * factor;
            double max = sweep[indexMax] * factor;
            values[EnSweepAnalyzerParameter.Minimum] = min;
            values[EnSweepAnalyzerParameter.Maximum] = max;
            values[EnSweepAnalyzerParameter.PeakPeak] = max - min;
            // index * tick is computed in long, and dividing by 1000 gives µs after the sweep
            // start. Sample 300 at 50,000 ns is 15,000 µs.
            values[EnSweepAnalyzerParameter.TimeMinimum] = indexMin * tick / 1000.0;
            values[EnSweepAnalyzerParameter.TimeMaximum] = indexMax * tick / 1000.0;
            // Fraction 0 measures the whole edge between the extremes, and 0.1 measures the 10 %
            // to 90 % part.
            values[EnSweepAnalyzerParameter.Slope] = Slope(sweep, tick, factor, indexMin, indexMax, 0.0);
            values[EnSweepAnalyzerParameter.Slope1090] = Slope(sweep, tick, factor, indexMin, indexMax, 0.1);
            values[EnSweepAnalyzerParameter.Slope2080] = Slope(sweep, tick, factor, indexMin, indexMax, 0.2);
            values[EnSweepAnalyzerParameter.Slope3070] = Slope(sweep, tick, factor, indexMin, indexMax, 0.3);
            return values;
        }

        /// <summary>
        /// Slope of the edge between the extremes, between the points where it crosses fraction and 1 - fraction of the way.
        /// </summary>
        private static double Slope(int[] sweep, long tick, double factor, int indexMin, int indexMax, double fraction)
        {
            if (indexMin == indexMax)
            {
                return 0;
            }

            // The edge always runs forward in time, from the earlier extreme to the later one,
            // whether it rises or falls.
            int from = Math.Min(indexMin, indexMax);
            int to = Math.Max(indexMin, indexMax);
            // Levels are in raw steps. The factor is applied only to the final difference.
            double startLevel = sweep[from] + fraction * (sweep[to] - sweep[from]);
            double endLevel = sweep[from] + (1 - fraction) * (sweep[to] - sweep[from]);
            // a becomes the first sample at or past startLevel, walking toward the later extreme.
            int a = from;
            while (a < to && !Reached(sweep[a], startLevel, sweep[to] > sweep[from])) a++;
            // b starts from a, so b is never before a.
            int b = a;
            while (b < to && !Reached(sweep[b], endLevel, sweep[to] > sweep[from])) b++;
            // Both levels can first be met at the same sample, for example extremes on adjacent
            // samples with a non-zero fraction. That avoids a zero time span.
            if (b == a)
            {
                return 0;
            }

            // Gives µV/s, negative on a falling edge. For example, 100 steps at 0.1 µV per step
            // over 10 samples of 50,000 ns is 10 µV / 0.0005 s = 20,000 µV/s.
            return (sweep[b] - sweep[a]) * factor / ((b - a) * tick / 1e9);
        }

        private static bool Reached(double value, double level, bool rising)
        {
            return rising ? value >= level : value <= level;
        }
    }
}
