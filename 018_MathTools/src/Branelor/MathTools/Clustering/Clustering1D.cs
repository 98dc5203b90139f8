using System.Collections.Generic;

namespace Branelor.MathTools.Clustering
{
  /// <summary>
  /// Interface that implements clustering for one-dimensional data
  /// </summary>
  public interface I1DClustering
  {
    /// <summary>
    /// The list is passed by reference, so an implementation may modify it.
    /// </summary>
    List<int> PerformClustering(List<double> values);
  }
}
