/*
 * Immutable peak record pairing a timestamp with the amplitude found there.
 */
using System;

namespace Branelor.MathTools.PeakDetection
{
	[Serializable]
	public class Peak
	{
		public Peak(long timeStamp, double amplitude)
		{
			TimeStamp = timeStamp;
			Amplitude = amplitude;
		}

		public long TimeStamp { get; }
		public double Amplitude { get; }
	}
}
