using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace Branelor.MathTools.PeakDetection
{
    /// <summary>
    /// Find peaks in M=1 dimensional data, which is equal to finding local maxima. In the terminology of this class, local minima are referred to as valleys. 
    /// The original data may have a higher resolution or non-linearly spaced in the first dimension, especially after peak detection. Therefore, there needs to be a mapping 
    /// between index and x location. This function assumes that the run length of the data is equal to double the distance between two values.
    /// </summary>
    public class FindPeaksMatlab : IPeakDetector
    {
        /// <summary>
        /// PreCreated peaks are <b>NOT</b> returned exactly as they are, but rounded to the next sampling point. This helps to specify widths which should 
        /// only be the results of limited sampling rates. 
        /// </summary>

        private bool xProvided;

        /// <summary>
        /// Relative to the baseline, minimum height for identified peaks.
        /// </summary>
        public double MinPeakHeight { get; set; }
        
        /// <summary>
        /// Minimum prominence for any peak. Prominence is first computed for all peaks independent of the threshold defined by <see cref="WidthReference"/>.         
        /// </summary>
        public double MinPeakProminence { get; set; }

        /// <summary>
        /// Minimum width for any peak to choose, which is defined by <see cref="WidthReference"/>.
        /// </summary>
        public double MinPeakWidth { get; set; }

        /// <summary>
        /// Maximum width for any peak to choose, which is defined by <see cref="WidthReference "/>.
        /// </summary>
        public double MaxPeakWidth { get; set; }

        /// <summary>
        /// Width of window around the peak in which no other peaks are detected. Smaller peaks get removed first.
        /// </summary>
        public double MinPeakDistance { get; set; }

        /// <summary>
        /// A peak is only considered, if the distance to its direct samples <b>both</b> are larger than this property
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Number of peaks to report at most. If =-1, it is set to the length of the input vector.
        /// </summary>
        public int NPeaks { get; set; }

        /// <summary>
        /// Specifiy whether half height or half prominence is used as a reference for width detection.
        /// </summary>
        public enWidthReference WidthReference { get; set; }

        /// <summary>
        /// Choose option for definition of widths (e.g. <see cref="MinPeakWidth "/>). 
        /// </summary>
        public enum enWidthReference
        {
            HalfPromincence = 0,
            HalfHeight = 1
        };
        
        /// <summary>
        /// Number of ticks of each CDS sample
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Parameter are chosen so that all peaks are returned.
        /// </summary>
        public FindPeaksMatlab(long tick)
        {
            // Defaults let every local maximum through: no height floor, no prominence, width,
            // distance or threshold limit, and no count limit.
            Tick = tick;
            MinPeakHeight = Double.NegativeInfinity;
            MinPeakProminence = 0;
            MinPeakWidth = 0;
            MaxPeakWidth = Double.PositiveInfinity;
            MinPeakDistance = 0;
            Threshold = 0;
            NPeaks = -1;
            WidthReference = enWidthReference.HalfPromincence;
        }

        /// <summary>
        /// Find the peaks in the ordered set with optional parameters.
        /// </summary>
        public IEnumerable<Peak> FindPeaks(Vector<double> data)
        {
            return FindPeaks(data, null);
        }

        /// <summary>
        /// Find peaks in M=1 dimensional data, which is equal to finding local maxima. In the terminology of this class, local minima are referred to as valleys.
        /// The original data may have a higher resolution or non-linearly spaced in the first dimension, especially after peak detection.
        /// Therefore, there needs to be a mapping between index and x location.
        /// </summary>
        /// <param name="data">M=1 dimensional data to find peaks in.</param>
        /// <param name="x">Optional <see cref="Vector{T}"/> of the same size as data to give the full x-axis. If left out, the data is assumed to range from 0 to data.Count-1</param>
        public IEnumerable<Peak> FindPeaks(Vector<double> data, Vector<double> x)
        {
            var npeaks = NPeaks;
            // -1 means no limit; data.Count is a cap no result can exceed.
            if (npeaks == -1)
            {
                npeaks = data.Count;
            }
            var minPeakHeight = MinPeakHeight;
            // With half-height widths the floor is raised to 0, so only peaks above zero pass the
            // strict height test.
            if (WidthReference == enWidthReference.HalfHeight)
            {
                minPeakHeight = Math.Max(minPeakHeight, 0);
            }
            xProvided = x != null;
            if (!xProvided)
            {
                // Default x is sample index times Tick, so timestamps are in ticks and
                // FoundPeak.Index recovers the sample index. A Tick of 0 makes that division
                // throw.
                x = DenseVector.Create(data.Count, (i) => i * Tick);
            }
            List<int> iPk;
            List<int> iFinite;
            List<int> iInfinite;
            // Fewer than three samples have no interior maximum; that branch leaves the first list
            // empty.
            if (data.Count < 3)
            {
                GetLocalMaximaShort(data, out iPk, out iFinite, out iInfinite);
            }
            else
            {
                // Out lists in order: finite interior maxima, positive-infinity samples, and
                // turning points including both ends.
                GetLocalMaxima(data, out iPk, out iFinite, out iInfinite);
            }
            var peakIdxCandidates = RemovePeaksBelowMinPeakHeight(data, iPk, minPeakHeight);
            peakIdxCandidates = RemovePeaksBelowThreshold(data, peakIdxCandidates);
            List<FoundPeak> peaks;
            // Without width or prominence limits the base and width pass is skipped, and peaks
            // keep default base, bounds and IsFinite.
            if (NeedWidth())
            {
                peaks = FindExtents(data, x, peakIdxCandidates, iPk, iFinite, iInfinite);
            }
            else
            {
                peaks = CombinePeaks(data, x, peakIdxCandidates, iFinite);
            }
            // Returns peaks sorted by descending amplitude, which makes the Take below keep the
            // highest ones.
            peaks = FindPeaksSeparatedByMoreThanMinPeakDistance(peaks);
            if (npeaks < peaks.Count)
            {
                peaks = peaks.Take(npeaks).ToList();
            }
            // Re-sorted into x order only after the count limit.
            peaks = peaks.OrderBy(p => p.TimeStamp).ToList();
            return peaks;
        }

        /// <summary>
        /// Determine if any widths of the found peaks need to be determined. This improves performance as it is ~20% slower.
        /// </summary>
        private bool NeedWidth()
        {
            return MinPeakWidth > 0 || MaxPeakWidth < Double.PositiveInfinity || MinPeakProminence > 0;
        }

        /// <summary>
        /// Finds all local maxima by simple comparison of neighbouring values. Optionally returns a 
        /// peak at the boundary if it is larger than the adjecant value.
        /// </summary>
        /// <param name="data"> Vector with data</param>
        /// <returns> List of peak locations and signs indicating if it is a degenerate peak or not. If the data has less than two values, 
        /// no peak is detected.
        /// </returns>
        internal void GetLocalMaximaShort(Vector<double> data, out List<int> iPk, out List<int> iInf, out List<int> iInflect)
        {
            iPk = new List<int>();
            iInf = new List<int>();
            iInflect = new List<int>();
            if (data.Count == 0)
            {
                return;
            }
            if (data.Count == 1)
            {
                if(double.IsPositiveInfinity(data[0]))
                {
                    iInf.Add(0);
                }
                else if (!double.IsNaN(data[0]))
                {
                    iInflect.Add(0);
                }
            }
            else if (data.Count == 2)
            {
                if (double.IsPositiveInfinity(data[0]))
                {
                    iInf.Add(0);
                }
                if (double.IsPositiveInfinity(data[1]))
                {
                    iInf.Add(1);
                }
                if (!double.IsNaN(data[0]) && !double.IsPositiveInfinity(data[0]))
                {
                    iInflect.Add(0);
                }
                // The second of two equal samples is not a separate turning point.
                if (!double.IsNaN(data[1]) && !double.IsPositiveInfinity(data[1]) && data[1] != data[0])
                { 
                    iInflect.Add(1);
                }
            }
        }


        internal void GetLocalMaxima(Vector<double> data, out List<int> iPk, out List<int> iInf, out List<int> iInflect)
        {
            iPk = new List<int>();
            iInf = new List<int>();
            // Index 0 is seeded here and the last turning point is appended after the loop, so the
            // base search always has both ends as valleys.
            iInflect = new List<int>{ 0 };

            var iInflection = 1;
            double d1 = data[0];
            double d2 = data[1];
            for (int i=2; i < data.Count; i++)
            {
                if (double.IsPositiveInfinity(data[i]))
                {
                    iInf.Add(i);
                }
                // Equal neighbours are skipped, so a flat top is reported once at its first index.
                // Example: 1, 3, 3, 2 gives a peak at index 1. A NaN never compares equal and
                // never forms a peak because both comparisons fail.
                if (data[i] != d2)
                {
                    if (d1 < d2 && data[i] < d2)
                    {
                        // A positive-infinity top is kept as a turning point but not as a finite
                        // peak.
                        if (!double.IsPositiveInfinity(d2))
                        {
                            iPk.Add(iInflection);
                        }
                        iInflect.Add(iInflection);
                    }
                    else if (d1 > d2 && data[i] > d2)
                    {
                        iInflect.Add(iInflection);
                    }
                    d1 = d2;
                    d2 = data[i];
                    iInflection = i;
                }
            }
            iInflect.Add(iInflection);
        }

        private List<int> RemovePeaksBelowMinPeakHeight(Vector<double> data, List<int> iPk, double minPeakHeight)
        {
            // Strict test: a peak exactly at the floor is dropped.
            var peakIdxCandidates = iPk.Where(x => data[x] > minPeakHeight).ToList();
            if (iPk.Count > 0 && peakIdxCandidates.Count == 0 && WidthReference != enWidthReference.HalfHeight)
            {
                Console.WriteLine("Warning: removed all peaks!");
            }
            return peakIdxCandidates;
        }

        private List<int> RemovePeaksBelowThreshold(Vector<double> data, List<int> iPk)
        {
            if (Threshold == 0)
            {
                return iPk;
            }
            var result = new List<int>();
            foreach (var candidate in iPk)
            {
                // End samples lack a neighbour on one side and are dropped once Threshold is
                // nonzero.
                if (candidate != 0 && candidate != data.Count - 1)
                {
                    double rightMax = Math.Max(data[candidate - 1], data[candidate + 1]);
                    // The peak must exceed its higher neighbour by at least Threshold. Example: 1,
                    // 5, 3 with Threshold 2 keeps the peak since 5 - 3 = 2.
                    if (data[candidate] - rightMax >= Threshold)
                    {
                        result.Add(candidate);
                    }
                }
            }
            return result;
        }

        private List<FoundPeak> FindExtents(Vector<double> data, Vector<double> x , List<int> iPk, List<int> iFinite, List<int> iInfinite, List<int> iInflect)
        {
            var dataNoInf = DenseVector.OfVector(data);
            // Infinite samples become NaN so the base search treats them as barriers; prominence
            // below still uses the original data.
            dataNoInf.MapInplace((i) => double.IsPositiveInfinity(i) ? double.NaN : i);
            var candidates = iPk.Select((p) => new PeakInternal(p)).ToList();
            GetPeakBase(dataNoInf, iPk, iFinite, iInflect, candidates);
            RemovePeaksBelowMinPeakProminence(data, candidates);
            GetPeakWidth(data, x, candidates);
            var peaks = CombineFullPeaks(data, x, iInfinite, candidates);
            RemovePeaksOutsideWidth(peaks);
            return peaks;
        }

        private void GetPeakBase(Vector<double> data, List<int> iPk, List<int> iFinite, List<int> iInflect, List<PeakInternal> peaks)
        {
            List<int> leftBase, rightBase;
            List<int> leftSaddelIdx, rightSaddleIdx;
            GetLeftBase(data, iPk, iFinite, iInflect, out leftBase, out leftSaddelIdx);
            // Right-side bases come from running the left-side search over the mirrored index
            // order; results are reversed back into peak order.
            var iPkReversed = iPk.ToList(); iPkReversed.Reverse();
            var iFiniteReversed = iFinite.ToList();iFiniteReversed.Reverse();
            var iInflectReversedRight = iInflect.ToList(); iInflectReversedRight.Reverse();
            GetLeftBase(data, iPkReversed, iFiniteReversed, iInflectReversedRight, out rightBase, out rightSaddleIdx);            
            rightBase.Reverse(); rightSaddleIdx.Reverse();
            for(int i=0; i<peaks.Count; i++)
            {
                peaks[i].LeftSaddleIndex = leftSaddelIdx[i];
                peaks[i].RightSaddleIndex = rightSaddleIdx[i];
                // The higher of the two lowest points is the base, so prominence is measured down
                // to the shallower side.
                peaks[i].Base = Math.Max(data[leftBase[i]], data[rightBase[i]]);
            }
        }

        /// <summary>
        /// For each requested peak, finds the lowest point back to the nearest strictly higher peak
        /// (base) and back to the nearest peak at least as high (saddle). iPeak must be an ordered
        /// subset of iFinite, and every iFinite entry must appear in iInflect.
        /// </summary>
        private void GetLeftBase(Vector<double> data, List<int> iPeak, List<int> iFinite, List<int> iInflect, out List<int> iBase, out List<int> iSaddle)
        {
            int nPeaks = iPeak.Count;
            iBase = Enumerable.Repeat(0, nPeaks).ToList();
            iSaddle = Enumerable.Repeat(0, nPeaks).ToList();
            // At most one push per finite peak, so arrays of iFinite.Count never overflow.
            var heightToInflectionStack = new double[iFinite.Count];
            var baseHeightStack = new double[iFinite.Count];
            var indexBaseStack = new int[iFinite.Count];
            var stackTop = -1;
            var iInflectionIdx = 0;
            var iFiniteIdx = 0;
            var iPeakIdx = 0;
            double baseHeight = Double.NaN;
            int baseIndex = 0;
            while (iPeakIdx < nPeaks)
            {
                // Walks the valleys before the current peak, keeping the latest one as the running
                // base.
                while (iInflect[iInflectionIdx] != iFinite[iFiniteIdx])
                {
                    baseIndex = iInflect[iInflectionIdx];
                    baseHeight = data[baseIndex];
                    // A NaN sample, including a former infinity, empties the stack so no base
                    // reaches across it; otherwise entries whose base lies above the new valley
                    // are dropped.
                    if (double.IsNaN(baseHeight)) stackTop = -1;
                    else while (stackTop >= 0 && baseHeightStack[stackTop] > baseHeight) --stackTop;
                    ++iInflectionIdx;
                }
                var heightToInflection = data[iInflect[iInflectionIdx]];
                // Lower peaks in between are absorbed, carrying their bases into the running
                // minimum.
                while (stackTop >= 0 && heightToInflectionStack[stackTop] < heightToInflection)
                {
                    if (baseHeightStack[stackTop] < baseHeight)
                    {
                        baseHeight = baseHeightStack[stackTop];
                        baseIndex = indexBaseStack[stackTop];
                    }
                    --stackTop;
                }
                // The saddle is recorded before equal-height peaks are absorbed, the base after.
                var backupBaseIndex = baseIndex;
                while (stackTop >= 0 && heightToInflectionStack[stackTop] <= heightToInflection)
                {
                    if (baseHeightStack[stackTop] < baseHeight)
                    {
                        baseHeight = baseHeightStack[stackTop];
                        baseIndex = indexBaseStack[stackTop];
                    }
                    --stackTop;
                }
                ++stackTop;
                heightToInflectionStack[stackTop] = heightToInflection;
                baseHeightStack[stackTop] = baseHeight;
                indexBaseStack[stackTop] = baseIndex;
                // Only peaks that passed the earlier filters get a result; the others only update
                // the stack.
                if (iInflect[iInflectionIdx] == iPeak[iPeakIdx])
                {
                    iBase[iPeakIdx] = baseIndex;
                    iSaddle[iPeakIdx] = backupBaseIndex;
                    ++iPeakIdx;
                }
                // A peak and its own turning-point entry are consumed together.
                ++iInflectionIdx;
                ++iFiniteIdx;
            }
        }

        private void RemovePeaksBelowMinPeakProminence(Vector<double> data, List<PeakInternal> peaks)
        {
            // Prominence is height minus base. Example: height 10 with base 4 gives 6.
            peaks.RemoveAll((p) => data[p.Index] - p.Base < MinPeakProminence);
        }

        private void GetPeakWidth(Vector<double> data, Vector<double> x, List<PeakInternal> peaks)
        {
            // A zero baseline means half height; the half-prominence branch replaces it with each
            // peak's base.
            List<double> baseInterp = Enumerable.Repeat(0, peaks.Count).Select((v) => (double)v).ToList();
            if(WidthReference == enWidthReference.HalfHeight)
            {//use left, right saddle as bounds. If any is outside the other region bounded by a saddle, cut the latter again. Thus, the region is refined.
                for (int i = 0; i < peaks.Count; i++)
                {
                    if (i == 0)
                    {
                        peaks[i].LeftBoundHalf = peaks[i].LeftSaddleIndex;
                    }
                    else
                    {
                        // Neighbouring regions are narrowed so adjacent peaks do not share width
                        // bounds.
                        peaks[i].LeftBoundHalf = Math.Max(peaks[i].LeftSaddleIndex, peaks[i - 1].RightSaddleIndex);
                    }
                    if (i == peaks.Count - 1)
                    {
                        peaks[i].RightBoundHalf = peaks[i].RightSaddleIndex;
                    }
                    else
                    {
                        peaks[i].RightBoundHalf = Math.Min(peaks[i].RightSaddleIndex, peaks[i + 1].LeftSaddleIndex);
                    }

                    // If narrowing puts a bound on the wrong side of the peak, the peak's own
                    // saddle is used.
                    if (peaks[i].LeftBoundHalf > peaks[i].Index)
                    {
                        peaks[i].LeftBoundHalf = peaks[i].LeftSaddleIndex;
                    }
                    if (peaks[i].RightBoundHalf < peaks[i].Index)
                    {
                        peaks[i].RightBoundHalf = peaks[i].RightSaddleIndex;
                    }
                }
            }
            else if (peaks.Count > 0)
            {
                baseInterp = peaks.Select((p) => p.Base).ToList();
                foreach(var peak in peaks)
                {
                    peak.LeftBoundHalf = peak.LeftSaddleIndex;
                    peak.RightBoundHalf = peak.RightSaddleIndex;
                }
            }
            GetHalfMaxBounds(data, x, peaks, baseInterp);
        }

        private void GetHalfMaxBounds(Vector<double> data, Vector<double> x, List<PeakInternal> peaks, List<double> baseline)
        {
            for (int i=0; i<peaks.Count; i++)
            {
                // Example: height 10 with base 4 gives 7; with the zero baseline it gives 5.
                double halfMaxHeight = (data[peaks[i].Index] + baseline[i]) / 2;
                var leftIntercept = FindLeftIntercept(data, peaks[i].Index, peaks[i].LeftBoundHalf, halfMaxHeight);
                double leftBound;
                // The walk hit the bound without crossing the reference, so the bound's x is used.
                if(leftIntercept < peaks[i].LeftBoundHalf)
                {
                    leftBound = x[peaks[i].LeftBoundHalf];
                }
                else
                {
                    leftBound = Linterp(x[leftIntercept], x[leftIntercept + 1], data[leftIntercept], data[leftIntercept + 1], data[peaks[i].Index], baseline[i]);
                }

                var rightIntercept = FindRightIntercept(data, peaks[i].Index, peaks[i].RightBoundHalf, halfMaxHeight);
                double rightBound;
                if (rightIntercept > peaks[i].RightBoundHalf)
                {
                    rightBound = x[peaks[i].RightBoundHalf];
                }
                else
                {
                    rightBound = Linterp(x[rightIntercept], x[rightIntercept - 1], data[rightIntercept], data[rightIntercept - 1], data[peaks[i].Index], baseline[i]);
                }
                peaks[i].LeftBound = leftBound;
                peaks[i].RightBound = rightBound;
            }
        }

        private int FindLeftIntercept(Vector<double> data, int idx, int borderIdx, double refHeight)
        {
            // The bound test comes first, so the walk stops at borderIdx - 1 without reading that
            // sample; a border of 0 returns -1.
            for (; idx >= borderIdx && data[idx] > refHeight; --idx);
            return idx;
        }

        private int FindRightIntercept(Vector<double> data, int idx, int borderIdx, double refHeight)
        {
            for (; idx <= borderIdx && data[idx] > refHeight; ++idx);
            return idx;
        }

        private double Linterp(double xa, double xb, double ya, double yb, double yc, double bc)
        {            
            // x where the segment crosses the midpoint of yc and bc. Example: xa 2, xb 3, ya 4, yb
            // 10, yc 10, bc 4 cross 7 at 2.5.
            double value = xa + (xb - xa) * (0.5 * (yc + bc) - ya) / (yb - ya);
            // Equal ya and yb give 0/0.
            if (Double.IsNaN(value))
            {
                if (Double.IsInfinity(bc))
                {
                    value = 0.5 * (xa + xb);
                }
                else
                {
                    value = xb;
                }
            }
            return value;
        }

        private List<FoundPeak> CombineFullPeaks(Vector<double> data, Vector<double> x, List<int> iInf, List<PeakInternal> peaks)
        {

            var result = new List<FoundPeak>();
            var iPk = peaks.Select((p) => p.Index).ToList();
            // Infinite samples are merged back in index order alongside the finite peaks.
            var iPkOut = iPk.Concat(iInf).OrderBy((i) => i).ToList();
            foreach (int peak in iPkOut)
            {
                // Casting x to long truncates fractional positions.
                result.Add(new FoundPeak((long)x[peak], data[peak], Tick));
            }
            for (int i=0; i<iPkOut.Count; i++)
            {
                if (iInf.Contains(iPkOut[i]))
                {
                    result[i].IsFinite = false;
                    result[i].Base = 0;
                    // Infinite peaks get a base of 0 and borders halfway to each neighbour,
                    // clamped at the array ends.
                    result[i].LeftProminenceX = 0.5 * (x[iPkOut[i]] + x[Math.Max(iPkOut[i] - 1, 0)]);
                    result[i].RightProminenceX = 0.5 * (x[iPkOut[i]] + x[Math.Min(iPkOut[i] + 1, x.Count-1)]);
                    result[i].LeftProminenceY = data[Math.Max(iPkOut[i] - 1, 0)];
                    result[i].RightProminenceY = data[Math.Min(iPkOut[i] + 1, x.Count - 1)];
                    result[i].LeftWidthBorderX = result[i].LeftProminenceX;
                    result[i].RightWidthBorderX = result[i].RightProminenceX;
                }
                else
                {
                    result[i].IsFinite = true;
                    PeakInternal peak = peaks.Find((p) => p.Index == iPkOut[i]);
                    result[i].Base = peak.Base;
                    result[i].LeftProminenceX = x[peak.LeftBoundHalf];
                    result[i].RightProminenceX = x[peak.RightBoundHalf];
                    result[i].LeftProminenceY = data[peak.LeftBoundHalf];
                    result[i].RightProminenceY = data[peak.RightBoundHalf];
                    result[i].LeftWidthBorderX = peak.LeftBound;
                    result[i].RightWidthBorderX = peak.RightBound;
                }
            }
            return result;
        }

        private void RemovePeaksOutsideWidth(List<FoundPeak> peaks)
        {
            if (peaks.Count == 0 || (MinPeakWidth == 0 && Double.IsPositiveInfinity(MaxPeakWidth)))
            {
                return;
            }
            else
            {
               // Width is measured in x units, ticks by default; widths equal to either limit are
               // kept.
               peaks.RemoveAll((p) => p.RightWidthBorderX - p.LeftWidthBorderX > MaxPeakWidth || p.RightWidthBorderX - p.LeftWidthBorderX < MinPeakWidth);
            }
        }

        private List<FoundPeak> CombinePeaks(Vector<double> data, Vector<double> x, List<int> iPk, List<int> iInf)
        {
            var result = new List<FoundPeak>();
            foreach (int peak in iPk.Concat(iInf).OrderBy((i) => i).ToList())
            {
                result.Add(new FoundPeak((long)x[peak], data[peak], Tick));
            }
            return result;
        }

        private List<FoundPeak> FindPeaksSeparatedByMoreThanMinPeakDistance(List<FoundPeak> peaks)
        {
            if(this.MinPeakDistance == 0 || peaks.Count == 0)
            {
                // Callers rely on descending amplitude even when no distance filter runs.
                return peaks.OrderByDescending((p) => p.Amplitude).ToList();
            }
            peaks = peaks.OrderByDescending((p => p.Amplitude)).ToList();
            var del = Enumerable.Repeat(false, peaks.Count).ToList();
            for (int i = 0; i < peaks.Count; i++)
            {
                if (!del[i])
                {
                    for (int j = 0; j < del.Count; j++)
                    {
                        // Every kept peak flags all peaks within MinPeakDistance of it, limits
                        // inclusive, then unflags itself. Peaks already flagged never suppress
                        // others, so larger peaks win; ties keep earlier order because the sort is
                        // stable.
                        del[j] = del[j] || (peaks[j].TimeStamp >= peaks[i].TimeStamp - MinPeakDistance && peaks[j].TimeStamp <= peaks[i].TimeStamp + MinPeakDistance);
                    }
                    del[i] = false;
                }
            }
            // Removing from the end keeps the flag indices aligned with the list.
            for (int i = del.Count - 1; i >= 0; i-- )
            {
                if (del[i])
                {
                    peaks.RemoveAt(i);
                }
            }
            return peaks;
        }

        /// <summary>
        /// Represent a single peak  which can be either finite or infinite (a degenrate peak at the border of the search interval). If it is finite, the extremum may be at a different location than the recorded index.
        /// </summary>
        public class FoundPeak : Peak
        {
            private readonly long tick;

            /// <summary>
            /// Initialize a peak removed by a discrete amount from the true peak.
            /// </summary>
            /// <param name="timeStamp">Location of the true peak.</param>
            public FoundPeak(long timeStamp, double amplitude, long tick) : base(timeStamp, amplitude)
            {
                this.tick = tick;
            }

            /// <summary>
            /// X coordinate of left end of the promincence of this peak. Only available if prominence has been calculated.
            /// </summary>
            public double LeftProminenceX { get; set; }
            
            /// <summary>
            /// X coordinate of right end of the promincence of this peak. Only available if prominence has been calculated.
            /// </summary>
            public double RightProminenceX { get; set; }

            /// <summary>
            /// Y coordinate of left end of the promincence of this peak. Only available if prominence has been calculated.
            /// </summary>
            public double LeftProminenceY { get; set; }

            /// <summary>
            /// Y coordinate of right end of the promincence of this peak. Only available if prominence has been calculated.
            /// </summary>
            public double RightProminenceY { get; set; }
            /// <summary>
            /// Left border of the peak for defined width.
            /// </summary>
            public double LeftWidthBorderX { get; set; }
            /// <summary>
            /// Right border of the peak for defined width.
            /// </summary>
            public double RightWidthBorderX { get; set; }
            /// <summary>
            /// Base of the peak, if the peak is infinite it also gives the value at the closest x coordinate of the data.
            /// </summary>
            public double Base { get; set; }
            /// <summary>
            /// Gives if the peak is finite or degenrate.
            /// </summary>
            public bool IsFinite { get; set; }
            /// <summary>
            /// Index of the peak wide. Multiply with the property <see cref="FindPeaksMatlab.Tick"/> to get the true peak location.
            /// </summary>
            public int Index
            {
                // Integer division, so a timestamp not on a multiple of tick rounds toward zero.
                get { return (int)(this.TimeStamp / tick); }
            }
        }

        /// <summary>
        /// Contains the internal peak representation including information on saddle points which is removed from the visible representation.
        /// </summary>
        private class PeakInternal
        {
            public PeakInternal(int index)
            {
                this.Index = index;
            }
            public int Index { get; set; }
            public int LeftSaddleIndex { get; set; }
            public int RightSaddleIndex { get; set; }
            public double Base { get; set; }
            public int LeftBoundHalf { get; set; }
            public int RightBoundHalf { get; set; }
            public double LeftBound { get; set; }
            public double RightBound { get; set; }
        }
    }
}
