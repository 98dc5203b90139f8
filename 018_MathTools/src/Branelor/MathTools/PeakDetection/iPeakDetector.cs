using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;

namespace Branelor.MathTools.PeakDetection
{
  /// <summary>
  /// Tick and MinPeakHeight are settable on the instance. FindPeaks returns an IEnumerable, so
  /// enumerating it twice may repeat work unless materialized.
  /// </summary>
  public interface IPeakDetector
  {
    /// <summary>
    /// Property that defines position of Peak in Vector: Index (=Tick) = Time (if SampleRate defined) or =Spatial Position in Vector.
    /// </summary>
    long Tick { get; set; }

    /// <summary>
    /// Minimum Peak height value used by find spikes methods.
    /// </summary>
    double MinPeakHeight { get; set; }

    /// <summary>
    /// Main functionality: Finding peaks in the given data.
    /// </summary>
    /// <param name="data">Ordered data in which to find the peaks.</param>
    /// <returns>IEnumerable of peaks</returns>
    IEnumerable<Peak> FindPeaks(Vector<double> data);
  }
}
