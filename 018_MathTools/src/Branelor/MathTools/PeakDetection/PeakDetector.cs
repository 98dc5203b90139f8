using MathNet.Numerics.LinearAlgebra;
using Branelor.MathTools.SignalProcessing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.MathTools.PeakDetection
{
	public class PeakDetector : IPeakDetector
	{
		private long tick;
		public long Tick
		{
			get
			{
				return tick;
			}
			set
			{
				// This keeps the dead time constant in time units. For example, DeadCount 300 at
				// tick 10 becomes 150 at tick 20. Integer division truncates the result.
				DeadCount = (int)(DeadCount * tick / value);
				tick = value;
			}
		}

		private double threshold;
		public double Threshold
		{
			get
			{
				return threshold;
			}
			set
			{
				// The value is stored as a negative number, so this detector looks for downward
				// excursions below the threshold.
				threshold = -Math.Abs(value);
			}
		}

        double IPeakDetector.MinPeakHeight
        {
            get
            {
                return Threshold;
            }
            set
            {
                Threshold = value;
            }
        }

        public int DeadCount { get; set; }

		public PeakDetector()
		{
			tick = 10;
			threshold = -3;
			// 3000 / 10 gives 300 samples of dead time after each peak.
			DeadCount = (int)(3000 / tick);
		}

		public IEnumerable<Peak> FindPeaks(Vector<double> data)
		{
			double noise = NoiseEstimate.MedianAbsoluteDeviation(data);
			return FindPeaksFromNoise(data, noise);
		}

		public List<Peak> FindPeaksFromNoise(Vector<double> data, double noise)
		{
			// The threshold is scaled by the noise, e.g. -3 * 0.5 = -1.5.
			return FindPeaksInternal(data, threshold * noise);
		}

		public List<Peak> FindPeaksFromThreshold(Vector<double> data)
		{
			return FindPeaksInternal(data, threshold);
		}

		private List<Peak> FindPeaksInternal(Vector<double> data, double thresh)
		{
			int frame = 0;
			List<Peak> peaks = new List<Peak>();

			while (frame < data.Count)
			{
				if (data[frame] <= thresh)
				{
					//check if left neighboor is larger or equal, if yes, do local search for minimum, if not skip
					if (frame == 0 || data[frame - 1] >= data[frame])
					{
						Peak peakValue = GetLocalMinimum(data, ref frame);
						peaks.Add(peakValue);
						// GetLocalMinimum leaves frame one past the minimum, and the dead count is
						// counted from there.
						frame += DeadCount;        //skip dead count to avoid overlapping peaks
						continue;
					}
				}
				frame++;
			}

			return peaks;
		}

		private Peak GetLocalMinimum(Vector<double> data, ref int frame)
		{   //At this point, data[frame] is already known to be <= thresh (we're interested in anything below -threshold, -3xNoise)
			double peakValue = data[frame];

			//continue as long as data is descending
			frame++;
			while (frame < data.Count)
			{
				double currentValue = data[frame];

				// Equal values keep the search going, so on a flat bottom the last flat sample is
				// reported.
				if (currentValue > peakValue)
				{   //when we found the local minimum stop searching
					break;
				}
				peakValue = currentValue;
				frame++;
			}
			// frame is one past the minimum. If the loop stops at frame 5 with tick 10, the
			// timestamp is 40.
			return new Peak((frame - 1) * tick, peakValue);
		}

	}
}
