/*
 * Detects peaks in a sample vector, or valleys when DetectValleys negates it first. NaN samples
 * are mapped to infinity. Forward differences are computed, and candidate indices are picked where
 * the slope changes sign according to EdgeMode. Candidates are then filtered by MinPeakHeight, by
 * Threshold against both neighbours and by MinPeakDistance in x units. Each kept index becomes a
 * Peak at its x position.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using Branelor.MathTools.SignalProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools.PeakDetection
{
	public class FindPeaksPython : IPeakDetector
	{
		public enum enEdgeMode
		{
			Both = 0,
			Rising = 1,
			Falling = 2,
			None = 3,
		}

		public double MinPeakHeight { get; set; }
		public double MinPeakDistance { get; set; }
		public double Threshold { get; set; }
		public enEdgeMode EdgeMode { get; set; }
		public bool KeepPeaksWithSameHeight { get; set; }
		public bool DetectValleys { get; set; }
		public long Tick { get; set; }

		public FindPeaksPython()
		{
			MinPeakHeight = 0;
			MinPeakDistance = 0;
			Threshold = 0;
			EdgeMode = enEdgeMode.Rising;
			KeepPeaksWithSameHeight = false;
			DetectValleys = false;
			Tick = 10;
		}

		public IEnumerable<Peak> FindPeaks(Vector<double> data)
		{
			return FindPeaks(data, null);

		}

		public IEnumerable<Peak> FindPeaks(Vector<double> data, Vector<double> x)
		{
			Vector<double> y;
			if (DetectValleys)
			{
				y = data.Negate();
			}
			else
			{
				y = DenseVector.OfVector(data);
			}
			if (x == null)
			{
				// Without an x axis, positions are sample index times Tick, e.g. Tick 10 gives 0,
				// 10, 20.
				x = DenseVector.Create(data.Count, i => i * Tick);
			}

			// Turning NaN into infinity lets EvaluateEdgeSetting drop candidates at those samples.
			y.MapInplace(d => { return double.IsNaN(d) ? double.PositiveInfinity : d; }, Zeros.Include);

			// dx[i] is y[i+1] - y[i] and the last entry is 0, e.g. y = 1,3,2 gives dx = 2,-1,0, so
			// index 1 is a peak.
			Vector<double> dx = y.MapIndexed((i, d) => { return i == y.Count - 1 ? 0 : y[i + 1] - d; }, Zeros.Include);

			List<int> ind = EvaluateEdgeSetting(dx, y);

			if (MinPeakHeight > 0)
			{
				ind.RemoveAll(i => y[i] < MinPeakHeight);
			}

			if (Threshold > 0)
			{
				// Candidate indices lie between 1 and Count - 2, so both neighbours exist.
				ind.RemoveAll(i => (Math.Min(y[i] - y[i - 1], y[i] - y[i + 1]) < Threshold));
			}

			if (MinPeakDistance > 0)
			{
				ind = RemoveSmallPeaks(ind, y, x);
			}

			return MakePeaks(ind, y, x);
		}

		private List<Peak> MakePeaks(List<int> ind, Vector<double> y, Vector<double> x)
		{
			return ind.Select(i => new Peak((long)x[i], y[i])).ToList();
		}

		private List<int> RemoveSmallPeaks(List<int> ind, Vector<double> y, Vector<double> x)
		{
			// Peaks are visited tallest first. Each surviving peak marks every peak within
			// MinPeakDistance for deletion and then unmarks itself. With KeepPeaksWithSameHeight,
			// only strictly lower neighbours are marked.
			List<int> indSorted = ind.OrderByDescending(i => y[i]).ToList();
			bool[] delMask = new bool[indSorted.Count];

			//find smaller close peaks within 'minPeakDistance'
			for (int i = 0; i < indSorted.Count; i++)
			{
				if (!delMask[i])
				{
					for (int j = 0; j < indSorted.Count; j++)
					{
						delMask[j] = delMask[j] || (x[indSorted[j]] >= x[indSorted[i]] - MinPeakDistance
													&& x[indSorted[j]] <= x[indSorted[i]] + MinPeakDistance && (!KeepPeaksWithSameHeight || y[indSorted[i]] > y[indSorted[j]]));
					}
					delMask[i] = false;
				}
			}

			//remove small peaks from index
			for (int i = delMask.Length - 1; i >= 0; i--)
			{
				if (delMask[i])
				{
					indSorted.RemoveAt(i);
				}
			}

			// Restores ascending index order after the height sort.
			return indSorted.OrderBy(i => i).ToList();
		}

		private List<int> EvaluateEdgeSetting(Vector<double> dx, Vector<double> data)
		{
			List<int> ind = new List<int>();

			if (EdgeMode == enEdgeMode.None)
			{
				// Indentify peaks
				for (int i = 1; i < dx.Count - 1; i++)
				{
					if (dx[i] < 0 && dx[i - 1] > 0)
					{
						ind.Add(i);
					}
				}
			}
			else
			{
				if (EdgeMode == enEdgeMode.Rising || EdgeMode == enEdgeMode.Both)
				{
					for (int i = 1; i < dx.Count - 1; i++)
					{
						// Allowing dx[i] == 0 marks the first sample of a flat top.
						if (dx[i] <= 0 && dx[i - 1] > 0)
						{
							ind.Add(i);
						}
					}
				}
				if (EdgeMode == enEdgeMode.Falling || EdgeMode == enEdgeMode.Both)
				{
					for (int i = 1; i < dx.Count - 1; i++)
					{
						// Allowing dx[i-1] == 0 marks the last sample of a flat top.
						if (dx[i] < 0 && dx[i - 1] >= 0)
						{
							ind.Add(i);
						}
					}
				}
			}

			//filter out peaks next to filtered data positions
			ind.RemoveAll(i => double.IsInfinity(data[i]) || double.IsInfinity(data[i] - 1) || double.IsInfinity(data[i] + 1));

			// Both mode can add an index twice, so duplicates are removed before sorting.
			return ind.Distinct().OrderBy(x => x).ToList();
		}
	}
}
