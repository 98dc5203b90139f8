using MathNet.Numerics.LinearAlgebra;
using System.Collections.Generic;

namespace Branelor.MathTools.Clustering
{
  /// <summary>
  /// Interface that implements clustering for multidimensional data
  /// </summary>
  public interface IMultiDimClustering
  {
    /// <summary>
    /// The matrix is passed by reference, so an implementation may modify it.
    /// </summary>
    List<int> PerformClustering(Matrix<double> observations);
  }
}
